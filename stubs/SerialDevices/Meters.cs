// Stands in for the line-protocol meters on RS-232: the HIOKI RM3545 resistance meter
// (HiokiRm3545), the OCV meter (Rs232Ocv2) and the thickness gauge (Rs232Thickness).
using System.Globalization;

namespace SerialDevices;

/// <summary>HIOKI RM3545: answers :FETCh? LIMit with its measured value in exponent form.</summary>
public class Rm3545Meter : LineStandIn
{
    public Rm3545Meter(decimal ohms) { Ohms = ohms; Start(); }

    public decimal Ohms { get; set; }

    protected override string? Answer(string command) =>
        Is(command, ":FETCh? LIMit") ? Ohms.ToString("0.00000E+00", CultureInfo.InvariantCulture) : null;
}

/// <summary>OCV meter: takes setup lines silently, answers :read? with resistance,voltage.</summary>
public class OcvMeter : LineStandIn
{
    public OcvMeter(float resistance, float voltage) { Resistance = resistance; Voltage = voltage; Start(); }

    public float Resistance { get; set; }
    public float Voltage { get; set; }

    protected override string? Answer(string command) =>
        Is(command, ":read?") ? Resistance.ToString("0.0000E+0", CultureInfo.InvariantCulture) + ","
            + Voltage.ToString("0.0000E+0", CultureInfo.InvariantCulture) : null;
}

/// <summary>Thickness gauge: takes setup lines silently, answers M0 with its reading.</summary>
public class ThicknessGauge : LineStandIn
{
    public ThicknessGauge(decimal millimetres) { Millimetres = millimetres; Start(); }

    public decimal Millimetres { get; set; }

    protected override string? Answer(string command) =>
        Is(command, "M0") ? Millimetres.ToString("0.000", CultureInfo.InvariantCulture) : null;
}
