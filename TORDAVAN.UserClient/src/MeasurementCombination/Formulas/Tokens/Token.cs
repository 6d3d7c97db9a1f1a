namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

/// <summary> A piece of an arithmetical formula, as found by the lexical analyzer.
/// Knows its source text and its start index in the formula.</summary>
public abstract class Token
{
    /// <summary> default constructor </summary>
    /// <param name="sourceString">the text of the token as it stands in the formula (empty for tokens the parser inserts).</param>
    /// <param name="sourcePosition">start index of the token in the formula.</param>
    protected Token( string sourceString, int sourcePosition )
    {
        SourceString = sourceString;
        SourcePosition = sourcePosition;
    }

    /// <summary> text of the token in the formula </summary>
    public string SourceString { get; private set; }

    /// <summary> zero-based start index of the token in the formula </summary>
    public int SourcePosition { get; private set; }

    /// <summary>Precedence of the token: the lower, the weaker it binds. Operands bind strongest.</summary>
    public virtual int Precedence { get{ return int.MaxValue;}}
};
