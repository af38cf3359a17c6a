/*
 * Plain data holder for a product row, with a caption attribute on each property.
 */
using System;

namespace DataCollection
{
    public class Product
    {
        private long id;
        private string code;
        /// <summary>
        /// Set to the construction time unless overwritten.
        /// </summary>
        private DateTime createdTime = DateTime.Now;
        private int status;
        private string site;

        [Caption("创建时间")]
        public DateTime CreatedTime { get => createdTime; set => createdTime = value; }
        [Caption("编号")]
        public long Id { get => id; set => id = value; }
        [Caption("条码")]
        public string Code { get => code; set => code = value; }
        [Caption("状态")]
        public int Status { get => status; set => status = value; }
        [Caption("工位")]
        public string Site { get => site; set => site = value; }
    }
}
