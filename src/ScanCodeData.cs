/*
 * One scan record shown as a grid row: when the code was scanned, the station index as text, and
 * the code itself, each with its column caption.
 */
using System;

namespace DataCollection;

public class ScanCodeData
{
    #region 属性
    //扫码时间
    private DateTime scanTime;
    [Caption("时间")]
    public DateTime ScanTime
    {
        get => scanTime;
        set => scanTime = value;
    } 
    //条码
    private string? site; 
    [Caption("工位")]
    public string? Site { get => site; set => site = value; }
    private string? code;
    [Caption("条码")]
    public string? Code { get => code; set => code = value; }
    #endregion
}
