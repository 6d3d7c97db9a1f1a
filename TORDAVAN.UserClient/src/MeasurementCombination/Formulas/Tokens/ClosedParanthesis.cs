namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

/// <summary> Token that indicates the end of a paranthesis in an arithmetical formula.
/// Equals a closing parenthesis in the formula.</summary>
public class ClosedParanthesis : Token
{
        /// <summary> default constructor </summary>
        /// <param name="sourceString">reference to the string that is tokenized. It is required that this reference remains valid as long as the token instance exists.</param>
        /// <param name="sourcePosition">start index of the token in the source String.</param>
        public ClosedParanthesis( string sourceString, int sourcePosition ) : base( sourceString, sourcePosition )
        {}

    /// <summary>
	///  returns an internal string representation of the token, that is not necessarily similar to the source string representation
	/// </summary>
    /// <returns> an internal string representation of the token, that is not necessarily similar to the source string representation</returns>
	public override string ToString()
    {
        // Fixed tag, not the source text, so it is the same for every closing bracket.
        return "<ClosedParanthesis>";
    }

    /// <summary>
	///  checks wether an other object is a equal token 
	/// </summary>
	/// <param name="obj"> any object</param>
    /// <returns>true, if obj is an instance of the same token class.</returns>
    public override bool Equals( object obj )
    {
        // Compares by type only: source string and position are ignored, so any two closing
        // brackets are equal; null gives false.
        return (obj is ClosedParanthesis );
    }
    
    /// <summary>
	///  returns a hashcode that identifies the token 
	/// </summary>
    /// <returns> the hashcode</returns>
    public override int GetHashCode()
    {
        // Constant, so every instance hashes alike, as Equals treats them all as equal; -2 differs
        // from the -1 of OpenParanthesis.
        return -2;
    }  


    /// <summary>Precendence of the token </summary>
    public override int Precedence { get{ return int.MaxValue - 2;}}
};
