namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

/// <summary> Token of an arithmetical operator (+, -, *, /) in a formula.</summary>
public class OperatorSymbol : Token
{
    /// <summary> default constructor </summary>
    /// <param name="sourceString">text of the operator in the formula.</param>
    /// <param name="sourcePosition">start index of the token in the formula.</param>
    /// <param name="value">kind of operator.</param>
    public OperatorSymbol( string sourceString, int sourcePosition, OperatorSymbolType value ) : base( sourceString, sourcePosition )
    {
        Value = value;
    }

    public OperatorSymbolType Value { get; private set; }

    public override string ToString()
    {
        return "<OperatorSymbol " + Value + ">";
    }

    public override bool Equals( object obj )
    {
        return (obj is OperatorSymbol other) && other.Value == Value;
    }

    public override int GetHashCode()
    {
        return (int)Value;
    }

    /// <summary>Plus and minus bind weaker (1) than times and division (2), as the expression tree nodes do.</summary>
    public override int Precedence
    {
        get
        {
            switch (Value)
            {
                case OperatorSymbolType.Plus:
                case OperatorSymbolType.Minus:
                    return 1;
                default:
                    return 2;
            }
        }
    }
};
