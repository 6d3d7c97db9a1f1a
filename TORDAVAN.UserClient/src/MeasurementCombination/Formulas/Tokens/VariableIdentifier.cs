namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

/// <summary> Token of a variable (a measurement A..Z) in a formula.</summary>
public class VariableIdentifier : Token
{
    /// <param name="sourceString">text of the identifier in the formula.</param>
    /// <param name="sourcePosition">start index of the token in the formula.</param>
    public VariableIdentifier( string sourceString, int sourcePosition ) : base( sourceString, sourcePosition )
    {
    }

    /// <summary> the identifier as written </summary>
    public string Value { get { return SourceString; } }

    public override string ToString()
    {
        return "<VariableIdentifier " + Value + ">";
    }

    public override bool Equals( object obj )
    {
        return (obj is VariableIdentifier other) && other.Value == Value;
    }

    public override int GetHashCode()
    {
        return Value == null ? 0 : Value.GetHashCode();
    }
};
