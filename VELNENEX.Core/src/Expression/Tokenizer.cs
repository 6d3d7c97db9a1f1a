/*
 * Splits expression text into tokens, reading one character at a time from a TextReader, with Ch
 * as a one-character lookahead. A caller calls NextToken repeatedly and reads the result from
 * Token, with the lexeme in ID and numeric values in I8Value, I4Value, FValue or DValue, depending
 * on the token kind. GetToken dispatches on the lookahead to the number, string, identifier and
 * guid scanners. NextToken then turns identifiers listed in Keywords into keyword tokens. Accept
 * and SkipTokens let a parser resynchronise after a syntax error, and diagnostics go to the log
 * with the input text and owner attached.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using Tools.General;

namespace VELNENEX.Core.Expression
{
  public class Tokenizer
  {
    private   static readonly  ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
 
    /// <summary>
    /// Lookup is case-sensitive with the default string comparer, so "And" or "TRUE" stay
    /// identifiers.
    /// </summary>
    public    static readonly Dictionary<string, Token> Keywords = new Dictionary<string, Token>
    {
      { "div"                , Token.Div               },
      { "and"                , Token.And               },
      { "or"                 , Token.Or                },
      { "then"               , Token.Then              },
      { "else"               , Token.Else              },
      { "if"                 , Token.If                },
      { "false"              , Token.FalseConst        },
      { "true"               , Token.TrueConst         },
      { "this"               , Token.This              },
      { "origin"             , Token.Origin            },
      { "target"             , Token.Target            },
      { "explicit"           , Token.Explicit          },
      { "auto"               , Token.Auto              }
    };
    /// <summary>
    /// Used by TokenToString for tokens that carry no lexeme of their own.
    /// </summary>
    public    static readonly Dictionary<Token, string> KeyNames = new Dictionary<Token, string>
    {
      {Token.None             , "None"                  },
      {Token.Illegal          , "Illegal"               },
      {Token.EOF              , "EOF"                   },
      {Token.Ident            , "Ident"                 },
      {Token.Guid             , "Guid"                  },
      {Token.Binary           , ""                      },
      {Token.Octal            , "Octal"                 },
      {Token.Hexadecimal      , "Hexadecimal"           },
      {Token.Int32Const       , "Int32Const"            },
      {Token.Int64Const       , "Int64Const"            },
      {Token.UInt32Const      , "UInt32Const"           },
      {Token.UInt64Const      , "UInt64Const"           },
      {Token.FConst           , "FConst"                },
      {Token.DConst           , "DConst"                },
      {Token.Sconst           , "Sconst"                },
      {Token.Cconst           , "Cconst"                },
      {Token.FalseConst       , "FalseConst"            },
      {Token.TrueConst        , "TrueConst"             },
      {Token.Lparent          , "Lparent"               },
      {Token.Rparent          , "Rparent"               },
      {Token.Lbrack           , "Lbrack"                },
      {Token.Rbrack           , "Rbrack"                },
      {Token.LCurlyBrace      , "LCurlyBrace"           },
      {Token.RCurlyBrace      , "RCurlyBrace"           },
      {Token.Semicolon        , "Semicolon"             },
      {Token.Comma            , "Comma"                 },
      {Token.Colon            , "Colon"                 },
      {Token.Dot              , "Dot"                   },
      {Token.QuestionMark     , "QuestionMark"          },
      {Token.Subrange         , "Subrange"              },
      {Token.Eql              , "Eql"                   },
      {Token.Neq              , "Neq"                   },
      {Token.Lss              , "Lss"                   },
      {Token.Leq              , "Leq"                   },
      {Token.Gtr              , "Gtr"                   },
      {Token.Geq              , "Geq"                   },
      {Token.Not              , "Not"                   },
      {Token.Cast             , "Cast"                  },
      {Token.In               , "In"                    },
      {Token.Group            , "Group"                 },
      {Token.Literal          , "Literal"               },
      {Token.Add              , "Add"                   },
      {Token.Sub              , "Sub"                   },
      {Token.Or               , "Or"                    },
      {Token.Xor              , "Xor"                   },
      {Token.Mul              , "Mul"                   },
      {Token.Divide           , "Divide"                },
      {Token.Div              , "Div"                   },
      {Token.Mod              , "Mod"                   },
      {Token.And              , "And"                   },
      {Token.Primary          , "Primary"               },
      {Token.With             , "With"                  },
      {Token.Do               , "Do"                    },
      {Token.If               , "If"                    },
      {Token.Then             , "Then"                  },
      {Token.Else             , "Else"                  },
      {Token.Case             , "Case"                  },
      {Token.Otherwise        , "Otherwise"             },
      {Token.This             , "This"                  },
      {Token.Origin           , "Origin"                },
      {Token.Target           , "Target"                },
      {Token.Explicit         , "Explicit"              },
      {Token.Auto             , "Auto"                  }
    };


    public Object                 Owner; // Only For Info/Warning/Error-Messages
    private TextReader            m_Input;
    /// <summary>
    /// Set only by the string constructor and used only to quote the input in log messages; it
    /// stays null when the TextReader constructor is used.
    /// </summary>
    private string                m_InputString;
    public Token                  Token;

    /// <summary>
    /// Lookahead character, not yet consumed; a line feed and the end of input both appear here as
    /// a space.
    /// </summary>
    public char                   Ch;
    public bool                   EOF;
    /// <summary>
    /// True after a line feed or at end of input, and cleared by the next ordinary character;
    /// strings, guids and line comments stop at it.
    /// </summary>
    public bool                   EOL;
    public StringBuilder          ID;
    /// <summary>
    /// I8Value and I4Value are written only for integer tokens: Int32Const sets both, and
    /// Int64Const sets I8Value and leaves I4Value at 0.
    /// </summary>
    public long                   I8Value;
  	public int 			    			      I4Value;
    /// <summary>
    /// FValue is set for every FConst; DValue only when the literal had a d/D exponent, or a
    /// fraction and no e/E exponent.
    /// </summary>
    public float				          FValue;
    public double 			          DValue;
    public static bool            IsKeyword(string str) 
    {
      // The guard is needed because Dictionary.ContainsKey throws on a null key.
      if (str == null)
        return false;
      return Keywords.ContainsKey(str);
    }

    public Tokenizer(TextReader inputReader)
    {
      m_Input        = inputReader;
      ID             = new StringBuilder(256);

      // Starting with a space makes the first GetToken call skip it as whitespace and so read the
      // first real character.
      Ch = ' '; 
      EOF = false;
      EOL = false;
    }
    /// <summary>
    /// A null string reads as empty input and yields EOF at once, while m_InputString keeps the
    /// null.
    /// </summary>
    public Tokenizer(string inputString) : this(new StringReader(inputString?? "")) // when no default value is set gen error append ""
    {
      m_InputString  = inputString;
    }

    bool  NextCh()
    {
      // Once EOF is set, further calls change nothing and keep reporting true.
      if(!EOF)
      {
        var iCh =  m_Input.Read();
        if (iCh == -1)
        {
          Ch = ' '; EOF = true; EOL = true;
        }
        else if(iCh == 10)
        {
          // Only LF (10) ends a line; a CR stays an ordinary character.
          Ch = ' '; EOL = true;
        }
        else
        {
          Ch = (char)iCh; EOL = false;
        }
      }
      return EOF;
    }

    public void                             PushMarker()
    {
    }
    public void                             PopMarker()
    {
    }
    public void                             MarkPosition()
    {
    }

    /// <summary>
    /// All three log helpers use one format: the message, the full input text, and the owner's
    /// ObjectID when an owner is set.
    /// </summary>
    public void                             Info(String msg)
    {
      Object owner = Owner;
      Log.Info("(Expression) "+msg+" in "+m_InputString+(owner != null?String.Format(" owner ID={0}",owner.ObjectID):"")); 
    }
    public void                             Warning(String msg)
    {
      Object owner = Owner;
      Log.Warn("(Expression) "+msg+" in "+m_InputString+(owner != null?String.Format(" owner ID={0}",owner.ObjectID):"")); 
    }
    public void                             Error(String msg)
    {
      Object owner = Owner;
      Log.Error("(Expression) "+msg+" in "+m_InputString+(owner != null?String.Format(" owner ID={0}",owner.ObjectID):"")); 
    }
    /// <summary>
    /// Precondition: followers should contain Token.EOF, since at end of input NextToken keeps
    /// returning EOF and this loop would not end.
    /// </summary>
    public void                             SkipTokens(BitSet64<Token> followers)
    {
      while(!followers[Token])
        NextToken();
    }
    public string                           TokenToString(Token token)
    {
      // Tokens with a variable lexeme return the scanned text in ID, so for an Int32Const this is
      // the digit string as written.
      switch(token)
      {
        case Token.Ident:
        case Token.Guid:
        case Token.Illegal:
        case Token.Int32Const:
        case Token.Int64Const:
        case Token.UInt32Const:
        case Token.UInt64Const:
        case Token.FConst:
        case Token.DConst:
        case Token.Sconst:
        case Token.Cconst:
          return ID.ToString();
        default:
          // A token missing from KeyNames is shown as "???".
          if (KeyNames.TryGetValue(token, out string result))
            return result;
          else
            return "???";
      }
    }
    public void         	                  Accept(BitSet64<Token> followers)
    {
      // A matching token is not consumed here; the caller advances. On a mismatch the error is
      // logged and tokens are discarded until one in followers is current.
      if(!followers[Token])
      { 
        Error("Syntax Error: Invalid Symbol: \""+TokenToString(Token)+"\"");
        SkipTokens(followers);
      }
    }
    void						                      ProcessNumber()
    {
      // Scanning is greedy and takes no sign: a leading minus is a separate Sub token. The token
      // kind is guessed from the shape first and narrowed after parsing.
      ID.Length = 0;
      Token = Token.Int64Const;

      while(Char.IsDigit(Ch))
      {
        ID.Append(Ch); NextCh();
      }

      if(Ch == '.')
      {
        ID.Append(Ch); NextCh();
        while(Char.IsDigit(Ch))
        {
          ID.Append(Ch); NextCh();
        }
        Token = Token.DConst;
      }
      // An e/E exponent makes the literal float-typed and a d/D exponent double-typed, overriding
      // the DConst set by a fraction, so 1.5e3 is scanned as FConst.
      if(Ch == 'E' || Ch == 'e' || Ch == 'D' || Ch == 'd')
      {
        if(Ch == 'E' || Ch == 'e')
          Token = Token.FConst;
        else
          Token = Token.DConst;

        ID.Append(Ch); NextCh();
        if(Ch == '+' || Ch == '-')
        {
          ID.Append(Ch); NextCh();
        }
        while(Char.IsDigit(Ch))
        {
          ID.Append(Ch); NextCh();
        }
      }
      // Example: "42" parses to 42, fits Int32 and becomes Int32Const with I4Value 42.
      // "3000000000" stays Int64Const with I4Value 0. A value beyond Int64 logs an error and
      // leaves both values 0, but keeps Int64Const.
      if(Token == Token.Int64Const)
      {
        if(Int64.TryParse(ID.ToString(), out I8Value))
        {
          if(Int32.MinValue <= I8Value && I8Value <= Int32.MaxValue)
          {
            Token   = Token.Int32Const;
            I4Value = (Int32) I8Value;
          }
          else
            I4Value = 0;
        }
        else
        {
          Error(String.Format("int64.TryParse({0})",ID));
          I8Value = 0;
          I4Value = 0;
        }
      }
      else if(Token == Token.DConst)
      {
        // The d/D exponent is rewritten to e so Double.TryParse accepts it. A result inside the
        // float range is narrowed, so "3.5" and "1.5d3" both end as FConst with DValue and FValue
        // set; only values outside that range stay DConst.
        if(Double.TryParse(ID.ToString().Replace('d', 'e').Replace('D', 'e'),System.Globalization.NumberStyles.Float, Types.Type.nfi_us, out DValue))
        {
          if(Single.MinValue <= DValue && DValue <= Single.MaxValue)
          {
            Token   = Token.FConst;
            FValue  = (Single) DValue;
          }
        }
        else
        {
          Error(String.Format("double.TryParse({0})", ID));

        }
      }
      else
      {
        // FConst literals from the e/E branch are parsed straight to float; DValue is not touched
        // on this path.
        if(!Single.TryParse(ID.ToString(),System.Globalization.NumberStyles.Float, Types.Type.nfi_us, out FValue))
          Error(String.Format("float.TryParse({0})",ID));
      }
    }

    void                      		ProcessString(char delimiter)
    {
      // The opening delimiter is skipped, and characters are copied verbatim, with no escape
      // handling, until the same delimiter or a line end; single and double quotes both yield
      // Sconst.
      ID.Clear();
      NextCh();
      while(!EOL && Ch != delimiter)
      {
        ID.Append(Ch); NextCh();
      }
      // Consumes the closing delimiter; if the line ended first, this only moves past the line
      // feed, and the unterminated string is accepted without an error.
      NextCh();
      Token = Token.Sconst;
    }
  
    void                         	ProcessIdentifier()
    {
      ID.Clear();
      // Digits and underscores are allowed after the first character, but GetToken only starts an
      // identifier on a letter, so a leading underscore is Illegal.
      while(Char.IsLetterOrDigit(Ch) || Ch == '_')
      {
        ID.Append(Ch); NextCh();
      }
  
      Token = Token.Ident;
    }

    /// <summary>
    /// Entered with Ch on the '{' after '#': skips it, collects the text up to '}' or the line end
    /// into ID, and still yields Guid after logging an error when the closing brace is missing.
    /// </summary>
    void                       	  ProcessGuid()
    {
      NextCh();
      ID.Length = 0;
      while(!EOL && Ch != '}')
      {
        ID.Append(Ch); NextCh();
      }
      if(Ch == '}')
      {
        NextCh();
      }
      else
        Error(String.Format("\'}}\' omitted in : {0}",m_Input));
      Token = Token.Guid;

    }
    void                        	GetToken()
    {
      // Loops because a line comment produces Token.None; scanning restarts after the comment
      // until a real token or EOF is found.
      do
      {
        while(!EOF && Char.IsWhiteSpace(Ch))
        {
          NextCh();
        }
        if(EOF)
            Token = Token.EOF;
        else
        {
          switch(Ch)
          {
            case '0': case '1': case '2': case '3': case '4':
            case '5': case '6': case '7': case '8': case '9':
              ProcessNumber();break;

            case '"' :
              ProcessString('"');
              break; 
            
            case '\'' :
              ProcessString('\'');
              break;

            case '{' :
                Token = Token.LCurlyBrace                ;NextCh();break;
            case '}' :
                Token = Token.RCurlyBrace                ;NextCh();break;
            
            case '(' :  Token = Token.Lparent                ;NextCh(); break;
            case ')' :  Token = Token.Rparent                ;NextCh(); break;
            case '[' :  Token = Token.Lbrack                 ;NextCh(); break;
            case ']' :  Token = Token.Rbrack                 ;NextCh(); break;
            case ';' :  Token = Token.Semicolon              ;NextCh(); break;
            case ',' :  Token = Token.Comma                  ;NextCh(); break;
            case '.' :  Token = Token.Dot                    ;NextCh(); break;
            case '+' :  Token = Token.Add                    ;NextCh(); break;
            case '-' :  Token = Token.Sub                    ;NextCh(); break;
            case '*' :  Token = Token.Mul                    ;NextCh(); break;
            case '/' :
              NextCh();
              // A line comment runs to the line feed, and the final NextCh moves past it; at end
              // of input EOL is already set, so the next pass yields EOF.
              if(Ch == '/') 
              {
                Token = Token.None;
                while(!EOL){NextCh();}
                NextCh();
              }
              else 
                Token = Token.Divide; 
              break;

            case '!' :
              NextCh();
              if(Ch == '=')
              {
                Token = Token.Neq; NextCh();
              }
              else 
                Token = Token.Not;
              break;

            // Single and doubled forms give the same token: & and && are both And, | and || both
            // Or, and = and == both Eql.
            case '&' :
              NextCh();
              if(Ch == '&')
              {
                Token = Token.And; NextCh();
              }
              else 
                Token = Token.And;
              break;

            case '|' :
              NextCh();
              if(Ch == '|')
              {
                Token = Token.Or; NextCh();
              }
              else 
                Token = Token.Or;
              break;

            case '<' :
              NextCh();
              if(Ch == '=')
              {
                Token = Token.Leq; NextCh();
              }
              else 
                Token = Token.Lss;
              break;
            
            case '>' :
              NextCh();
              if(Ch == '=')
              {
                Token = Token.Geq; NextCh();
              }
              else 
                Token = Token.Gtr;
              break;

            case '=' :
              NextCh();
              if(Ch == '=')
              {
                Token = Token.Eql; NextCh();
              }
              else 
                Token = Token.Eql;
              break;


            case '$' :  Token = Token.Group               ;NextCh(); break;

            case '?':   Token = Token.QuestionMark        ;NextCh(); break;
             
            case ':' :
              NextCh();
              if(Ch == ':')
              {
                Token = Token.Cast; NextCh();
              }
              else 
                Token = Token.Colon;
              break;

            // Only "#{" starts a guid; a lone '#' becomes Literal, and the character after it is
            // left as lookahead.
            case '#' :
              NextCh();
              if(Ch == '{')
                ProcessGuid();
              else 
                Token = Token.Literal;
              break;

            // These cases only fall through to default: '%', '@' and '\\' are not letters, so they
            // become Illegal with the character kept in ID.
            case '%' :
            case '@' :
            case 'A' : case 'B' : case 'C' : case 'D' : case 'E' : case 'F' : case 'G' : case 'H' : case 'I' :
            case 'J' : case 'K' : case 'L' : case 'M' : case 'N' : case 'O' : case 'P' : case 'Q' : case 'R' :
            case 'S' : case 'T' : case 'U' : case 'V' : case 'W' : case 'X' : case 'Y' : case 'Z' :
            case '\\':
            default:
            if(Char.IsLetter(Ch))
              ProcessIdentifier();
            else
            {
              Token = Token.Illegal;
              ID.Clear().Append(Ch);
              NextCh();
            }
              break;
          }
        }
      }while(Token == Token.None); //while Token
    }
    public void                   NextToken()
    {
      GetToken();
      Token token;
    
      // Keywords are recognised here rather than in GetToken, and ID keeps the keyword text, e.g.
      // "if" scans as Ident and comes back as Token.If.
      if((Token == Token.Ident)  && Keywords.TryGetValue(ID.ToString(), out token))
          Token = token;

    }
    /// <summary>
    /// Consumes the whole input, logging one line per token until EOF, so the same tokenizer cannot
    /// be used for parsing afterwards.
    /// </summary>
    public void                   Dump()
    {
      NextToken();
      while(Token != Token.EOF)
      {
        switch(Token)
        {
          case Token.Ident : Log.Info(string.Format("Token: {0} Value: {1}",Token,ID ));break;
          // Int32Const logs I8Value, which equals I4Value for that token; Int64Const and FConst
          // fall to the default and log only the token name.
          case Token.Int32Const: Log.Info(string.Format("Token: {0} Value: {1}",Token,I8Value)); break;
          case Token.DConst: Log.Info(string.Format("Token: {0} Value: {1}",Token,DValue)); break;
          default: Log.Info(string.Format("Token: {0}", Token)); break;
        }
        NextToken();
      }
    }
  }

}
