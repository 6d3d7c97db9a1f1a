namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

/// <summary> Token of a number (scalar) in a formula.</summary>
public class NumberLiteral : Token
{
    /// <param name="sourceString">text of the number in the formula.</param>
    /// <param name="sourcePosition">start index of the token in the formula.</param>
    /// <param name="value">value of the number.</param>
    public NumberLiteral( string sourceString, int sourcePosition, double value ) : base( sourceString, sourcePosition )
    {
        Value = value;
    }

    public double Value { get; private set; }

    public override string ToString()
    {
        return "<NumberLiteral " + Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ">";
    }

    public override bool Equals( object obj )
    {
        return (obj is NumberLiteral other) && other.Value == Value;
    }

    public override int GetHashCode()
    {
        return Value.GetHashCode();
    }
};
