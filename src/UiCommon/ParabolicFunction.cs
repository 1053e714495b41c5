namespace Brimerix.UiCommon
{
    /// <summary>
    /// A function defined on the range [XMin, XMax].
    /// </summary>
    public interface IMathFunction<TX, TY>
    {
        TX XMin { get; }
        TX XMax { get; }
        TY Calc(TX x);
    }

    /// <summary>
    /// A·x² + B·x + C on [XMin, XMax].
    /// </summary>
    public class ParabolicFunction : IMathFunction<double, double>
    {
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double XMin { get; set; }
        public double XMax { get; set; }

        public double Calc(double x)
        {
            return A * x * x + B * x + C;
        }
    }
}
