/*
 * Turns a message selector string into a type-checked expression tree, partly evaluated in
 * advance, and serializes that tree into a binary stream. The constructor only tokenizes,
 * collecting tokens in the list held by root. BuildTree must run next. It rewrites those same
 * lists in place: it groups parentheses, replaces IN, IS and LIKE runs with Operation nodes,
 * splits the rest by operator precedence, and folds constant parts, leaving the result in
 * expressionTree. SelectorExpressionType and Wire only read expressionTree, so before BuildTree
 * they report TOK_ZERO and null. Syntax and type problems surface as InvalidSelectorException,
 * mostly with a one-based character position in the text.
 */
namespace TIBCO.EMS {
using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// Produces expression tree from the selector string
/// </summary>
/// <remarks>
/// <strong>Note:</strong> This class is internally used by the EMS messaging
/// architecture for property-based access of EMS messages. Its use is not 
/// recommended for any other purpose.
/// </remarks>
internal class Selector
{
    // Overview
    // 
    // Selector syntax is as follows:
    //
    //    identifer comparison expression, for example a=1
    //    identifer IS [NOT] NULL, for example a is null
    //    identifer [NOT] IN (string literals separated by comma), for example i IN ('aa', 'bb')
    //    identifer [NOT] LIKE string literal, for example a LIKE 'sample'
    //      with percent as wildcard, for example a like 'samp%', or ESCAPE char, for example a like '100%' escape '\'
    //    identifer [NOT] BETWEEN numeric expression AND numeric expression, for example two BETWEEN one + 2 and 10 / 2
    //    expression can be combined with parentheses, for example (a = 2) or (b = 1)
    //
    // The constructor splits the selector string into tokens (recognizable chunks of
    // the string). Keywords are recognized case-insensitively, and identifiers naming
    // standard JMS header or JMSX properties get their property id and operand type.
    //
    // BuildTree groups parentheses into nested expressions, builds IN, IS and LIKE
    // operations, and then splits the expression into an operation tree - binary tree
    // with root as an operator, and left and right nodes as operands:
    //
    //             or
    //            /  \
    //    a = 'aabbcc' between one - 1 and sum + 100
    //
    // Operands are type-checked, constant sub-expressions are folded, BETWEEN is
    // rewritten as a pair of comparisons, and a single-element selector is compared
    // with TRUE. The resulting tree is serialized by the Wire property.
    //

    /// <summary>
    /// Keyword table entry
    /// </summary>
    private class Keyword
    {
        private string text;
        private int length;
        private SelectorTok type;
        /// <summary>
        /// Length is stored beside the text so that GetNameType can skip any entry whose length
        /// differs from the candidate word before it runs the case-insensitive comparison.
        /// </summary>
        internal Keyword(string text, int length, SelectorTok type)
        {
            this.text = text;
            this.length = length;
            this.Type = type;
        }
        internal string Text { get { return this.text; } }
        internal int Length { get { return this.length; } }
        internal SelectorTok Type
        {
            set { this.type = value; }
            get { return this.type; }
        }
    }
    /// <summary>
    /// These two bounds frame the keyword table. The shortest entries (OR, IS, IN) have two
    /// characters and the longest (BETWEEN) has seven, so GetNameType rejects any word outside 2..7
    /// without scanning. A new keyword outside that range needs these limits widened first.
    /// </summary>
    internal const int KEYWORD_MIN_LEN = 2;
    internal const int KEYWORD_MAX_LEN = 7;
    /// <summary>
    /// Each entry's stored length must equal the length of its text, because GetNameType matches on
    /// the stored Length, not on Text.Length. A mismatch would make the keyword unreachable.
    /// </summary>
    private static Keyword[] keywords = {
        new Keyword("AND", 3, SelectorTok.TOK_KEY_AND),
        new Keyword("OR", 2, SelectorTok.TOK_KEY_OR),
        new Keyword("NOT", 3, SelectorTok.TOK_KEY_NOT),
        new Keyword("NULL", 4, SelectorTok.TOK_KEY_NULL),
        new Keyword("TRUE", 4, SelectorTok.TOK_KEY_TRUE),
        new Keyword("FALSE", 5, SelectorTok.TOK_KEY_FALSE),
        new Keyword("IS", 2, SelectorTok.TOK_KEY_IS),
        new Keyword("IN", 2, SelectorTok.TOK_KEY_IN),
        new Keyword("BETWEEN", 7, SelectorTok.TOK_KEY_BETWEEN),
        new Keyword("LIKE", 4, SelectorTok.TOK_KEY_LIKE),
        new Keyword("ESCAPE", 6, SelectorTok.TOK_KEY_ESCAPE)
    };

    /// <summary>
    /// Pairs a standard header or JMSX property name with the property id and operand type that
    /// SetIdentifierType copies onto a matching identifier token.
    /// </summary>
    private class Property
    {
        private string text;
        private SelectorName id;
        private SelectorOperand type;
        internal Property(string text, SelectorName id, SelectorOperand type)
        {
            this.text = text;
            this.id = id;
            this.Type = type;
        }
        internal string Text { get { return this.text; } }
        internal SelectorName Id { get { return this.id; } }
        internal SelectorOperand Type
        {
            set { this.type = value; }
            get { return this.type; }
        }
    }

    /// <summary>
    /// The operand type given here drives later type checks. A name typed OPERAND_NUMBER, such as
    /// JMSPriority, is treated as a number by GetOperandType, so "JMSPriority = 'x'" is rejected by
    /// Checkop_equal as a number compared with a string. Names must be unique, because the static
    /// constructor adds them as Hashtable keys.
    /// </summary>
    private static Property[] properties = {
        new Property("JMSDeliveryMode", SelectorName.NAMEDeliveryMode, SelectorOperand.OPERAND_STRING),
        new Property("JMSPriority", SelectorName.NAMEPriority, SelectorOperand.OPERAND_NUMBER),
        new Property("JMSMessageID", SelectorName.NAMEMessageID, SelectorOperand.OPERAND_STRING),
        new Property("JMSTimestamp", SelectorName.NAMETimestamp, SelectorOperand.OPERAND_NUMBER),
        new Property("JMSCorrelationID", SelectorName.NAMECorrelationID, SelectorOperand.OPERAND_STRING),
        new Property("JMSType", SelectorName.NAMEType, SelectorOperand.OPERAND_STRING),
        new Property("JMSXUserID", SelectorName.NAMEXUserID, SelectorOperand.OPERAND_STRING),
        new Property("JMSXAppID", SelectorName.NAMEXAppID, SelectorOperand.OPERAND_STRING),
        new Property("JMSXDeliveryCount", SelectorName.NAMEXDeliveryCount, SelectorOperand.OPERAND_NUMBER),
        new Property("JMSXGroupID", SelectorName.NAMEXGroupID, SelectorOperand.OPERAND_STRING),
        new Property("JMSXGroupSeq", SelectorName.NAMEXGroupSeq, SelectorOperand.OPERAND_NUMBER),
        new Property("JMSXProducerTXID", SelectorName.NAMEXProducerTXID, SelectorOperand.OPERAND_STRING),
        new Property("JMSXConsumerTXID", SelectorName.NAMEXConsumerTXID, SelectorOperand.OPERAND_STRING),
        new Property("JMSXRcvTimestamp", SelectorName.NAMEXRcvTimestamp, SelectorOperand.OPERAND_NUMBER),
        new Property("JMSXState", SelectorName.NAMEXState, SelectorOperand.OPERAND_NUMBER)
    };

    /// <summary>
    /// Standard properties by name
    /// </summary>
    private static Hashtable propsMap;

    /// <summary>
    /// Builds propsMap once from the properties table. Hashtable.Add throws on a duplicate key, so
    /// a repeated name would make the type initializer fail. Lookups use the default string
    /// comparison, which is case-sensitive, so "jmspriority" is not found.
    /// </summary>
    static Selector()
    {
        propsMap = new Hashtable();
        foreach (Property prop in properties)
        {
            propsMap.Add(prop.Text, prop);
        }
    }

    /// <summary>
    /// Get name of token by type
    /// </summary>
    /// <param name="type">Token type</param>
    /// <returns>String name of token type</returns>
    internal static string GetTypeName(SelectorTok type)
    {
        // Every label is exactly eight characters, padded with spaces. Any type not listed, such
        // as TOK_ZERO, falls to the question-mark label.
        switch (type)
        {
            case SelectorTok.TOK_NAME: return "NAME    ";
            case SelectorTok.TOK_STRING: return "STRING  ";
            case SelectorTok.TOK_NUMBER_INTEGER: return "NUM-INT ";
            case SelectorTok.TOK_NUMBER_FLOAT: return "NUM-REAL";
            case SelectorTok.TOK_COMMA: return "COMMA   ";
            case SelectorTok.TOK_EQUAL: return "EQUAL   ";
            case SelectorTok.TOK_NOT_EQUAL: return "NOT_EQ  ";
            case SelectorTok.TOK_BEGIN: return "BEGIN   ";
            case SelectorTok.TOK_END: return "END     ";
            case SelectorTok.TOK_LESS: return "LESS    ";
            case SelectorTok.TOK_LESS_THAN: return "LESS_TH ";
            case SelectorTok.TOK_GREATER: return "GREATER ";
            case SelectorTok.TOK_GREATER_THAN: return "GREAT-TH";
            case SelectorTok.TOK_PLUS: return "PLUS    ";
            case SelectorTok.TOK_MINUS: return "MINUS   ";
            case SelectorTok.TOK_MULTIPLY: return "MULTIPLY";
            case SelectorTok.TOK_DIVIDE: return "DIVIDE  ";
            case SelectorTok.TOK_EXPRESSION: return "EXPRESSN";
            case SelectorTok.TOK_KEY_AND: return "Key-AND ";
            case SelectorTok.TOK_KEY_OR: return "Key-OR  ";
            case SelectorTok.TOK_KEY_NOT: return "Key-NOT ";
            case SelectorTok.TOK_KEY_NULL: return "Key-NULL";
            case SelectorTok.TOK_KEY_TRUE: return "Key-TRUE";
            case SelectorTok.TOK_KEY_FALSE: return "Key-FALS";
            case SelectorTok.TOK_KEY_IS: return "Key-IS  ";
            case SelectorTok.TOK_KEY_IN: return "Key-IN  ";
            case SelectorTok.TOK_KEY_BETWEEN: return "Key-BETW";
            case SelectorTok.TOK_KEY_LIKE: return "Key-LIKE";
            case SelectorTok.TOK_KEY_ESCAPE: return "Key-ESC ";
            default: return "????    ";
        }
    }

    /// <summary>
    /// Get operation name from TOK_XXX code
    /// </summary>
    /// <param name="op">Token code</param>
    /// <returns>Operation name, if recognized; otherwise, "???(opcode)"</returns>
    internal static string GetOperationName(SelectorTok op)
    {
        // BEGIN and END break out of the switch on purpose, as does any code not listed. They
        // reach the fallback, which embeds the enum's name, for example "???(TOK_BEGIN)".
        switch (op)
        {
            case SelectorTok.TOK_EQUAL: return "EQUAL";
            case SelectorTok.TOK_NOT_EQUAL: return "NOT EQUAL";
            case SelectorTok.TOK_LESS: return "LESS";
            case SelectorTok.TOK_LESS_THAN: return "LESS-THAN";
            case SelectorTok.TOK_GREATER: return "GREATER";
            case SelectorTok.TOK_GREATER_THAN: return "GREATER-THAN";
            case SelectorTok.TOK_BEGIN: break;
            case SelectorTok.TOK_END: break;
            case SelectorTok.TOK_KEY_AND: return "AND";
            case SelectorTok.TOK_KEY_OR: return "OR";
            case SelectorTok.TOK_KEY_NOT: return "NOT";
            case SelectorTok.TOK_KEY_IS: return "IS";
            case SelectorTok.TOK_KEY_IN: return "IN";
            case SelectorTok.TOK_KEY_BETWEEN: return "BETWEEN";
            case SelectorTok.TOK_KEY_LIKE: return "LIKE";
            case SelectorTok.TOK_PLUS: return "PLUS";
            case SelectorTok.TOK_MINUS: return "MINUS";
            case SelectorTok.TOK_MULTIPLY: return "MULTIPLY";
            case SelectorTok.TOK_DIVIDE: return "DIVIDE";
        }
        return "???(" + op + ")";
    }

    /// <summary>
    /// Get selector error text from selector error code
    /// </summary>
    /// <param name="error">Selector error code</param>
    /// <returns>Human-readable string describing selector error</returns>
    internal static string ErrorText(SelectorTokens error)
    {
        // Only the three listed tokenizer error codes have specific text; any other value yields
        // "Unknown error".
        switch (error)
        {
            case SelectorTokens.TOKEN_STRING_NOT_TERMINATED:
                return "string not terminated";
            case SelectorTokens.TOKEN_NOT_TERMINATED: return "Unexpected end";
            case SelectorTokens.TOKEN_INVALID_SYNTAX: return "Syntax error";
            default: return "Unknown error";
        }
    }

    /// <summary>
    /// Returns the type of token if it is a keyword
    /// </summary>
    /// <param name="s">Token to check for keyword</param>
    /// <returns>Token type: if token is a keyword, returns its keyword type; otherwise, returns TOK_NAME</returns>
    internal static SelectorTok GetNameType(string s)
    {
        // Example: "and" has length 3, so it passes the 2..7 bound. It is compared only with AND
        // and NOT, and matches AND ignoring case, giving TOK_KEY_AND. "ANDY" has length 4, is
        // compared with NULL, TRUE and LIKE, matches none, and stays TOK_NAME.
        int len = s.Length;
        if (len < KEYWORD_MIN_LEN || len > KEYWORD_MAX_LEN)
            return SelectorTok.TOK_NAME;

        foreach (Keyword kw in keywords)
        {
            if (kw.Length != len) continue;
            if (String.Compare(kw.Text, s, true) == 0)
                return kw.Type;
        }
        return SelectorTok.TOK_NAME;
    }

    /// <summary>
    /// Sets property id and operand type of identifier token if it represents standard EMS message property
    /// </summary>
    /// <param name="token">Token representing some identifier</param>
    private static void SetIdentifierType(SelectorToken token)
    {
        // Only plain name tokens with a string value that begins with "JMS" are looked up. Every
        // other name, including a JMS-prefixed name missing from the table, keeps its default
        // property id and operand type, so GetOperandType later classifies it as a generic
        // identifier.
        if (token.Type != SelectorTok.TOK_NAME)
            return;
        string s = token.Value as string;
        if (s == null)
            return;
        if (!s.StartsWith("JMS"))
            return;

        Property prop = (Property)propsMap[s];
        if (prop == null)
        {
            return;
        }
        token.PropertyId = prop.Id;
        token.OperandType = prop.Type;
    }

    /// <summary>
    /// Throws selector exception with position of the given operation or token
    /// </summary>
    /// <param name="text">Error text</param>
    /// <param name="obj">Operation or token the error refers to</param>
    private void Ex(string text, object obj)
    {
        // Never returns normally: each path ends in a throw, and callers rely on this by using a
        // checked value straight after calling it. The position comes from an Operation or a
        // SelectorToken. It stays -1 for null or any other object, and then the exception carries
        // no position text.
        int pos = -1;
        if (obj != null)
        {
            if (obj is Operation)
            {
                pos = (obj as Operation).Position;
            }
            else if (obj is SelectorToken)
            {
                pos = (obj as SelectorToken).Position;
            }
        }
        if (text == null)
        {
            text = "Invalid selector syntax";
        }
        if (pos >= 0)
        {
            // Positions are zero-based character indexes, so one is added to report them as
            // one-based.
            throw new InvalidSelectorException(text, poserr + (pos + 1));
        }
        throw new InvalidSelectorException(text);
    }

    /// <summary>
    /// Selector text
    /// </summary>
    private string selector = null;
    /// <summary>
    /// Current position in the selector
    /// </summary>
    private int position = 0;
    /// <summary>
    /// Length of the selector
    /// </summary>
    private int length = 0;
    /// <summary>
    /// Root expression token holding the list of tokens
    /// </summary>
    private SelectorToken root = null;
    /// <summary>
    /// Char buffer for constructing tokens
    /// </summary>
    private char[] charbuf = null;
    /// <summary>
    /// Character elements of the selector string
    /// </summary>
    private char[] selchars = null;
    /// <summary>
    /// Resulting expression tree
    /// </summary>
    private object expressionTree = null;

    /// <summary>
    /// poserr is always followed by a one-based position, and synerr is the generic message used by
    /// the number and string readers.
    /// </summary>
    private string poserr = "Error at or near position ";
    private string synerr = "Invalid selector syntax";
    /// <summary>
    /// numericTerminators lists the characters that may follow a number with no whitespace in
    /// between. stringTerminators adds the comma so that 'a','b' can appear inside an IN list. Any
    /// other character straight after a literal is a syntax error, as in "12abc" or "'x'y". Because
    /// the comma is absent from numericTerminators, "1,2" fails while reading the 1.
    /// </summary>
    private string numericTerminators = "+-)*/=<>";
    private string stringTerminators = "+-)*/=<>,";

    /// <summary>
    /// The text is trimmed first. A null or empty selector produces no tokens and leaves root null,
    /// and BuildTree then returns at once. charbuf is set to null after tokenizing to drop the
    /// growth buffer that ReadStringLiteral may have enlarged.
    /// </summary>
    internal Selector(string selector)
    {
        if (selector != null)
            selector = selector.Trim();
        this.selector = selector;
        if (selector != null && selector.Length > 0)
        {
            length = selector.Length;
            selchars = selector.ToCharArray();
            tokenize();
        }
        charbuf = null;
    }
    /// <summary>
    /// Both properties read root directly. ProcessParenthesis, run by BuildTree, can reassign root
    /// to a nested expression token, so after BuildTree these can show an inner list rather than
    /// the full token sequence.
    /// </summary>
    internal ArrayList Tokens { get { return (ArrayList)this.root.Value; } }
    internal bool IsEmpty { get { return ((ArrayList)this.root.Value).Count == 0; } }

    /// <summary>
    /// Reads one numeric literal starting at position, which points at an optional sign, a digit or
    /// a dot. It returns an integer token holding a long, or a float token holding a double, and
    /// moves position past the literal, including any L suffix. The radix is chosen up front: "0x"
    /// gives hex, "0" followed by 0-7 gives octal, and anything else is decimal. A fraction or an
    /// exponent forces decimal floating point.
    /// </summary>
    private SelectorToken ReadNumber()
    {
        SelectorToken token = null;
        int pos = position;
        int start = position;
        int cindex = position;
        int digits = 0;
        int realed = 0;
        int fractionDigits = 0;
        int exponent = 0;
        int expSign = 0;
        int expDigitCnt = 0;
        int radix = 10;
        bool hasDigits = false;
        bool revert = false;
        bool hasLong = false;
        int end = length;

        // see if we have sign
        if (selchars[cindex] == '+' || selchars[cindex] == '-')
        {
            // A leading minus stays part of the number text;
            // a leading plus is skipped
            if (selchars[cindex] == '-')
            {
                revert = true;
            }
            else
            {
                start++;
            }
            cindex++;
        }
            
        // For hex, start skips "0x", and for a negative number also the sign, because
        // Convert.ToInt64 with radix 16 takes only digits; the sign is applied after conversion.
        // Example "-0x1F": start moves 0 to 2 to 3, numText is "1F", which converts to 31 and is
        // then negated to -31. A "0" at the very end does not take this branch and is read as
        // decimal.
        if (selchars[cindex] == '0' && cindex + 1 < end)
        {
            if (selchars[cindex + 1] == 'x' || selchars[cindex + 1] == 'X')
            {
                radix = 16;
                cindex = cindex + 2;
                // adjust for hexadecimal indexes
                start = start + 2;
                if (revert)
                {
                    start++;
                }
                while (cindex < end)
                {
                    if ((selchars[cindex] >= '0' && selchars[cindex] <= '9') ||
                        (selchars[cindex] >= 'a' && selchars[cindex] <= 'f') ||
                        (selchars[cindex] >= 'A' && selchars[cindex] <= 'F'))
                    {
                        digits++;
                    }
                    else
                        break;
                    cindex++;
                } // end while
            } // end if (selchars[cindex+1] == 'x')
            else if (selchars[cindex + 1] >= '0' && selchars[cindex + 1] <= '7')
            {
                // For octal, numText keeps a leading minus. Example "-017": numText is "-017", the
                // Substring(1) in the conversion drops the sign to parse "017" as 15, and the
                // result is negated to -15. "08" does not enter this branch, because 8 is not an
                // octal digit, and is read as decimal 8.
                radix = 8;
                cindex++;
                while (cindex < end)
                {
                    if (selchars[cindex] >= '0' && selchars[cindex] <= '7')
                    {
                        digits++;
                    }
                    else
                        break;
                    cindex++;
                } // end while
            } // end else if (selchars[cindex+1] >= '0' && <= '7')
        } // end if (selchars[cindex] == '0'
        // This decimal loop also runs after a hex or octal run, and it is the only place that sets
        // hasDigits. After an octal run, any further decimal digit therefore marks a bad octal.
        // Example "078": the octal loop takes 7, this loop takes 8, and the octal check below
        // throws.
        while (cindex < end)
        {
            if (selchars[cindex] >= '0' && selchars[cindex] <= '9')
            {
                hasDigits = true;
                digits++;
            }
            else
                break;
            cindex++;
        } // end while
        // The L suffix is honoured only in decimal. It is kept out of numText by stepping cindex
        // back before the Substring and forward again afterwards, so "12L" parses "12" and leaves
        // position after the L.
        if (cindex < end && radix == 10 && (selchars[cindex] == 'L' || selchars[cindex] == 'l'))
        {
            // L or l means long
            hasLong = true;
            cindex++;
        }
        else
        {
            // Now we check if we have floating...
            if (cindex < end && selchars[cindex] == '.')
            {
                // A hex literal cannot carry a fraction. An octal-looking literal with a fraction,
                // such as "07.5", switches to decimal and parses as 7.5.
                if (radix == 16)
                {
                    throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
                }
                realed = 1;
                radix = 10;
                cindex++;
                while (cindex < end)
                {
                    if (selchars[cindex] >= '0' && selchars[cindex] <= '9')
                    {
                        fractionDigits++;
                    }
                    else
                        break;
                    cindex++;
                } // end while
            }
            // ...and exponent
            if (cindex < end && (selchars[cindex] == 'E' || selchars[cindex] == 'e'))
            {
                // An exponent needs at least one mantissa digit, so ".e5" is rejected here.
                if (digits == 0 && fractionDigits == 0)
                {
                    throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
                }
                exponent = 1;
                radix = 10;
                cindex++;
                if (cindex < end && (selchars[cindex] == '+' || selchars[cindex] == '-'))
                {
                    expSign = 1;
                    cindex++;
                }
                while (cindex < end)
                {
                    if (selchars[cindex] >= '0' && selchars[cindex] <= '9')
                    {
                        expDigitCnt++;
                    }
                    else
                        break;
                    cindex++;
                } // end while
            }
            else if (radix == 8 && hasDigits)
            {
                // octal number followed by decimal digits
                throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
            }
        } // end if (cindex < end && radix == 10
        // Whatever follows the literal must be whitespace, the end of text, or one of
        // numericTerminators.
        if (cindex < selchars.Length)
        {
            char c = selchars[cindex];
            if (!Char.IsWhiteSpace(c))
            {
                // Is this specified terminator?
                if (numericTerminators.IndexOf(c) < 0)
                {
                    throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
                }
            }
        } // end if (cindex < selchars.Length)
        if (expSign != 0 && expDigitCnt == 0 || digits == 0 && fractionDigits == 0)
        {
            throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
        }

        if (hasLong)
        {
            cindex--;
        }

        // A decimal minus stays in the text and is parsed directly: "-12" gives -12, and the
        // negation below applies only to hex and octal. Floating text is parsed with the invariant
        // culture, so '.' is the decimal separator whatever the current locale.
        string numText = selector.Substring(start, cindex - start);
        try
        {
            if (realed == 0 && exponent == 0)
            {
                long number = Convert.ToInt64((revert && radix == 8) ? numText.Substring(1) : numText, radix);
                if (revert && radix != 10)
                {
                    number = -number;
                }
                token = new SelectorToken(SelectorTok.TOK_NUMBER_INTEGER, number);
            }
            else
            {
                double real = Convert.ToDouble(numText, CultureInfo.InvariantCulture);
                token = new SelectorToken(SelectorTok.TOK_NUMBER_FLOAT, real);
            }
        }
        catch (FormatException)
        {
            throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
        }
        catch (OverflowException)
        {
            throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
        }
        if (hasLong)
        {
            cindex++;
        }
        // update position and return the token
        position = cindex;
        return token;
    }

    /// <summary>
    /// Entered with position already just past the opening quote, because NextToken advances before
    /// its switch. Characters are copied into charbuf until an unpaired quote is met, and a doubled
    /// quote yields one quote, so 'it''s' gives it's. Flags is 1 when every character is ASCII and
    /// 2 otherwise. Reaching the end of text without a closing quote throws.
    /// </summary>
    private SelectorToken ReadStringLiteral()
    {
        SelectorToken token = null;
        int end = length;
        int start = position;
        int cindex = start;
        int index = 0;
        bool ascii = true;

        if (charbuf == null)
            charbuf = new char[48];

        while (cindex < end)
        {
            // The buffer doubles once only one free slot remains, copying the index characters
            // filled so far, so literals of any length fit.
            if (index >= charbuf.Length - 1)
            {
                char[] newbuf = new char[charbuf.Length * 2];
                Array.Copy(charbuf, 0, newbuf, 0, index);
                charbuf = newbuf;
            }

            if (selchars[cindex] == '\'')
            {
                if ((cindex < end - 1) && (selector[cindex + 1] == '\''))
                {
                    // escaping "'" with "''"
                    charbuf[index++] = '\'';
                    cindex += 2;
                    continue;
                }
                else
                {
                    string literal = new string(charbuf, 0, index);
                    // position moves past the closing quote before the terminator check, so the
                    // next NextToken call starts right after the literal.
                    position = cindex + 1;

                    // Check terminator
                    if (cindex + 1 < selchars.Length)
                    {
                        char c = selchars[cindex + 1];
                        if (!Char.IsWhiteSpace(c))
                        {
                            // Is this specified terminator?
                            if (stringTerminators.IndexOf(c) < 0)
                            {
                                throw new InvalidSelectorException(synerr, poserr + (cindex + 2));
                            }
                        }
                    } // end if (cindex + 1 < selchars.Length)
                    token = new SelectorToken(SelectorTok.TOK_STRING, literal, (ascii) ? 1 : 2);
                    return token;
                }
            }
            if (selchars[cindex] > 0x7F)
                ascii = false;
            charbuf[index++] = selchars[cindex++];
        }
        throw new InvalidSelectorException("string literal not terminated", poserr + (cindex + 1));
    }

    /// <summary>
    /// Skips whitespace and returns null at the end of text. Otherwise it returns one token whose
    /// Position is the zero-based index of its first character. prevToken decides whether a sign
    /// starts a number or is an operator.
    /// </summary>
    SelectorToken NextToken(SelectorToken prevToken)
    {
        while (position < length && Char.IsWhiteSpace(selchars[position]))
        {
            position++;
        }
        if (position == length)
            return null;
        SelectorToken token;
        SelectorToken t;
        int pos = position;
        int cindex = pos;
        int end = length;
        bool ascii = true;
        // see if we have signed number: we have to check that:
        // a) we do not have previous token at all, this or
        // a1) previous token is not a number
        // a2) previous token is not identifier
        if (selchars[cindex] == '+' || selchars[cindex] == '-')
        {
            // A sign as the last character can start nothing, so it is a syntax error.
            if (cindex >= end - 1)
            {
                throw new InvalidSelectorException(synerr,
                    poserr + (cindex + 1));
            }

            // Could be a minus followed by a number
            if (selchars[cindex + 1] == '.' || selchars[cindex + 1] >= '0' && selchars[cindex + 1] <= '9')
            {
                if (prevToken == null ||
                    prevToken != null &&
                    (prevToken.Type != SelectorTok.TOK_NUMBER_INTEGER &&
                        prevToken.Type != SelectorTok.TOK_NUMBER_FLOAT &&
                        prevToken.Type != SelectorTok.TOK_NAME &&
                        prevToken.Type != SelectorTok.TOK_END))
                {
                    token = ReadNumber();
                    token.Position = pos;
                    return token;
                }
            }
        }
        // now check if number
        if (selchars[cindex] == '.' || selchars[cindex] >= '0' && selchars[cindex] <= '9')
        {
            token = ReadNumber();
            token.Position = pos;
            return token;
        }
        // all other cases: recognize the next single word
        // Setting position to next character after the first 'start' one!
        position = cindex + 1;
        switch (selchars[cindex])
        {
            case '\'':
                token = ReadStringLiteral();
                token.Position = pos;
                return token;
            case '(':
                t = new SelectorToken(pos, SelectorTok.TOK_BEGIN);
                return t;
            case ')':
                t = new SelectorToken(pos, SelectorTok.TOK_END);
                return t;
            case ',':
                t = new SelectorToken(pos, SelectorTok.TOK_COMMA);
                return t;
            case '*':
                t = new SelectorToken(pos, SelectorTok.TOK_MULTIPLY);
                return t;
            case '/':
                t = new SelectorToken(pos, SelectorTok.TOK_DIVIDE);
                return t;
            case '=':
                t = new SelectorToken(pos, SelectorTok.TOK_EQUAL);
                return t;
            case '+':
                t = new SelectorToken(pos, SelectorTok.TOK_PLUS);
                return t;
            case '-':
                t = new SelectorToken(pos, SelectorTok.TOK_MINUS);
                return t;
            // '<' must be followed by another character, so a selector cannot end with it. "<="
            // gives TOK_LESS_THAN and "<>" gives TOK_NOT_EQUAL; otherwise only '<' is consumed as
            // TOK_LESS. Note that TOK_LESS_THAN means "<=" here.
            case '<':
                // less than or less than or equal
                if (cindex >= length - 1)
                    throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
                cindex++;
                if (selchars[cindex] == '=')
                {
                    position = cindex + 1;
                    t = new SelectorToken(pos, SelectorTok.TOK_LESS_THAN);
                    return t;
                }
                else
                {
                    if (selchars[cindex] == '>')
                    {
                        position = cindex + 1;
                        t = new SelectorToken(pos, SelectorTok.TOK_NOT_EQUAL);
                        return t;
                    }
                    t = new SelectorToken(pos, SelectorTok.TOK_LESS);
                    return t;
                }
            // Same shape as '<': ">=" gives TOK_GREATER_THAN, which means ">=", and anything else
            // leaves a single '>' as TOK_GREATER.
            case '>':
                // great than or greater than or equal
                if (cindex >= length - 1)
                    throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
                cindex++;
                if (selchars[cindex] == '=')
                {
                    position = cindex + 1;
                    t = new SelectorToken(pos, SelectorTok.TOK_GREATER_THAN);
                    return t;
                }
                else
                {
                    t = new SelectorToken(pos, SelectorTok.TOK_GREATER);
                    return t;
                }
        }
        // Only cases left: id or dot (.), which cannot be part of the selector expression
        if (selchars[cindex] == '.' || !Utilities.IsJavaIdentifierStart(selchars[cindex]))
        {
            throw new InvalidSelectorException(synerr, poserr + (cindex + 1));
        }
        // check the identifier
        if (selchars[cindex] > 0x7F) ascii = false;
        // The identifier runs while characters are valid Java identifier parts. Any non-ASCII
        // character clears the ascii flag, which is stored as Flags 1 or 2.
        while (++cindex < length)
        {
            if (!Utilities.IsJavaIdentifierPart(selchars[cindex]))
                break;
            if (selchars[cindex] > 0x7F)
                ascii = false;
        }
        string ident = selector.Substring(pos, cindex - pos);
        position = cindex;
        SelectorToken idToken = new SelectorToken(pos, SelectorTok.TOK_NAME, ident, (ascii) ? 1 : 2);
        // Only ASCII identifiers are looked up in the standard property table. tokenize also
        // converts only tokens with flag bit 1 into keywords.
        if (ascii)
        {
            SetIdentifierType(idToken);
        }
        return idToken;
    }

    /// <summary>
    /// Pulls tokens until NextToken returns null and appends them to the list in root, which is
    /// created on the first token. Name tokens that match a keyword become keyword tokens, with
    /// their Value set to null and Flags cleared.
    /// </summary>
    private void tokenize()
    {
        if (this.selector == null || this.selector.Length == 0)
            return;
        SelectorToken token = null;
        SelectorToken prev = null;
        bool needBegin = false;

        int number = 0;
        while (true)
        {
            token = this.NextToken(prev);
            if (token == null)
            {
                return;
            }
            prev = token;
            if (token.Type == SelectorTok.TOK_NAME && (token.Flags & 1) != 0)
            {
                SelectorTok tokenType = GetNameType((string)token.Value);
                if (tokenType != SelectorTok.TOK_NAME)
                {
                    // It is a keyword, so change the type and null value
                    token.Type = tokenType;
                    token.Value = null;
                    token.Flags = 0;
                }
            }
            // The token right after IN must be an opening parenthesis. For example, "a IN 'x'" is
            // rejected here with the position of the string.
            if (needBegin && token.Type != SelectorTok.TOK_BEGIN)
            {
                throw new InvalidSelectorException("Invalid selector syntax", "IN must be followed by opening parenthesis. Error at or near position " + (token.Position + 1));
            }
            needBegin = (token.Type == SelectorTok.TOK_KEY_IN);

            // add token to some array-based container
            number++;

            if (this.root == null)
            {
                // The list is a synchronized ArrayList, like every list the later steps build. All
                // grouping and rewriting in BuildTree works on this list in place.
                this.root = new SelectorToken(SelectorTok.TOK_EXPRESSION, ArrayList.Synchronized(new ArrayList()));
            }
            ((ArrayList)(this.root.Value)).Add(token);
        }
    }



    /*
       Find position of closing parenthesis after expected element starting at startToken.
       @param startToken Starting token, which position is used to report missing closing parenthesis.
       @param expr Expression being processed.
       @param pos Start position of the search
       @return End element index, starting from 0. Throws if no corresponding end parenthesis was found.
     */
    private int FindEnd(SelectorToken startToken, SelectorToken expr, int pos)
    {
        // Any nested '(' met during the scan is folded in place into a single expression token by
        // ProcessBeginParenthesis. The list shrinks, so the first ')' found at this level is the
        // one that matches startToken.
        SelectorToken t;
        ArrayList list = (ArrayList)expr.Value;
        int index = pos;
        while (index < list.Count)
        {
            t = (SelectorToken)(list[index]);
            if (t.Type == SelectorTok.TOK_BEGIN)
                ProcessBeginParenthesis(t, expr, index);
            else if (t.Type == SelectorTok.TOK_END)
                return index;
            index++;
        }
        throw new InvalidSelectorException("Missing closing parenthesis", poserr + (startToken.Position + 1));
    }

    /// <summary>
    /// Any ')' still present after grouping had no matching '(', as in "a = 1)". The check recurses
    /// into expression tokens so that nested groups are covered too.
    /// </summary>
    private void CheckExtraEnd(ArrayList toks)
    {
        foreach (SelectorToken t in toks)
        {
            if (t.Type == SelectorTok.TOK_END)
            {
                throw new InvalidSelectorException("Unbalanced closing parenthesis", poserr + (t.Position + 1));
            }
            else if (t.Type == SelectorTok.TOK_EXPRESSION)
            {
                CheckExtraEnd((ArrayList)t.Value);
            }
        }
    }


    /// <summary>
    /// Groups all parentheses, then descends while root holds exactly one expression token whose
    /// value is a list. Example "((a = 1))": the inner group becomes an expression token, the outer
    /// pair then wraps a single element and is unwrapped, and root ends as the expression token
    /// holding [a, =, 1].
    /// </summary>
    private void ProcessParenthesis()
    {
        if (root == null)
            return;
        ProcessParenthesis(root);
        ArrayList toks = (ArrayList)root.Value;
        while (toks.Count == 1)
        {
            root = (SelectorToken)(toks[0]);
            if (root.Value == null || !(root.Value is ArrayList))
            {
                break;
            }

            if (root.Type != SelectorTok.TOK_EXPRESSION)
            {
                break;
            }
            toks = root.Value as ArrayList;

        }

        toks = root.Value as ArrayList;
        if (toks != null)
        {
            this.CheckExtraEnd(toks);
        }
    }

    /// <summary>
    /// Each '(' is replaced by its group, or removed, by ProcessBeginParenthesis, so i++ moves past
    /// the finished group.
    /// </summary>
    private void ProcessParenthesis(SelectorToken expr)
    {
        ArrayList toks = (ArrayList)(expr.Value);

        int i = 0;
        while (i < toks.Count)
        {
            SelectorToken t = toks[i] as SelectorToken;
            if (t == null)
            {
                continue;
            }
            if (t.Type == SelectorTok.TOK_BEGIN)
            {
                this.ProcessBeginParenthesis(t, expr, i);
            }
            i++;
        }
    }

    /// <summary>
    /// Handles three cases. "()" is removed entirely. A group of one element is unwrapped: "('aa')"
    /// leaves just the string token, because after the first RemoveAt the ')' has moved to pos+1. A
    /// longer group is copied into a new expression token with its own list, which replaces the
    /// whole run from '(' to ')'.
    /// </summary>
    private void ProcessBeginParenthesis(SelectorToken startToken, SelectorToken expr, int pos)
    {
        ArrayList toks = (ArrayList)(expr.Value);
        int index = FindEnd(startToken, expr, pos + 1);
        if (index == pos + 1)
        {
            toks.RemoveAt(pos);
            toks.RemoveAt(pos);
        }
        else if (index == pos + 2)
        {
            toks.RemoveAt(pos);
            toks.RemoveAt(pos + 1);
        }
        else
        {
            ArrayList subexpr = ArrayList.Synchronized(new ArrayList());
            for (int i = pos + 1; i < index; i++)
            {
                subexpr.Add(toks[i]);
            }
            for (int i = pos; i <= index; i++)
            {
                toks.RemoveAt(pos);
            }
            SelectorToken p = new SelectorToken(SelectorTok.TOK_EXPRESSION, subexpr);
            toks.Insert(pos, p);
        }
    }

    /// <summary>
    /// Finds the lowest-precedence logical operator and builds an Operation around it, or returns
    /// null. OR is searched first, so it binds loosest. The first OR splits the list, and any later
    /// ORs stay in the right operand to be split on recursion. For example, "a OR b OR c" gives
    /// left [a] and right [b, OR, c].
    /// </summary>
    private Operation SplitLogical(ArrayList toks)
    {
        SelectorToken t;
        SelectorToken tok = null;

        // Logical: OR < AND < NOT
        for (int i = 0; i < toks.Count; i++)
        {
            t = toks[i] as SelectorToken;
            if (t == null)
            {
                continue;
            }
            if (t.Type == SelectorTok.TOK_KEY_OR)
            {
                // OR or AND as the first or last token has no operand on one side and is rejected.
                if (i == 0 || i == toks.Count - 1)
                {
                    throw new InvalidSelectorException("Invalid operation syntax", poserr + (t.Position + 1));
                }
                Operation Operandoperation = new Operation(toks, SelectorTok.TOK_KEY_OR, i, t.Position);
                return Operandoperation;
            }
        }
        for (int i = 0; i < toks.Count; i++)
        {
            t = toks[i] as SelectorToken;
            if (t == null)
            {
                continue;
            }
            if (t.Type == SelectorTok.TOK_KEY_AND)
            {
                if (i == 0 || i == toks.Count - 1)
                    throw new InvalidSelectorException("Invalid operation syntax", poserr + (t.Position + 1));

                // Looks back from this AND to the nearest BETWEEN or AND. If BETWEEN is nearer,
                // this AND separates the BETWEEN bounds and is skipped. Example "x BETWEEN 1 AND 5
                // AND y = 2": the AND at index 3 sees BETWEEN first and is skipped, and the AND at
                // index 5 sees that AND first, so the split happens there.
                for (int j = i - 1; j >= 0; j--)
                {
                    tok = toks[j] as SelectorToken;
                    if (tok != null)
                    {
                        if (tok.Type == SelectorTok.TOK_KEY_BETWEEN || tok.Type == SelectorTok.TOK_KEY_AND)
                        {
                            break;
                        }
                    }
                }
                if (tok != null && tok.Type == SelectorTok.TOK_KEY_BETWEEN)
                {
                    continue;
                }
                else
                {
                    Operation Operandoperation = new Operation(toks, SelectorTok.TOK_KEY_AND, i, t.Position);
                    return Operandoperation;
                }
            }
        }
        // NOT is recognized only as the first token. It is removed from the list in place, and the
        // rest becomes the left operand of a unary Operation with a null right side. For example,
        // "NOT a = 1" gives NOT over [a, =, 1].
        if (toks.Count > 0)
        {
            t = toks[0] as SelectorToken;
            if (t != null)
            {
                if (t.Type == SelectorTok.TOK_KEY_NOT)
                {
                    if (toks.Count == 1)
                    {
                        throw new InvalidSelectorException("Invalid operation syntax", poserr + (t.Position + 1));
                    }
                    toks.RemoveAt(0);
                    Operation Operandoperation = new Operation(t.Type, toks, null, t.Position);
                    return Operandoperation;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Replaces each IN, IS and LIKE run with one Operation element, recursing into nested lists
    /// and expression tokens. It must run before Lift and Split, which expect these runs to be
    /// single elements. After a replacement, scanning resumes right after the new element.
    /// </summary>
    private void ProcessArrayList(ArrayList toks)
    {
        SelectorToken t, t0, t1;
        bool notOp = false;
        ArrayList subList;
        int i = 0;
        while (i < toks.Count)
        {
            object element = toks[i];
            notOp = false;
            if ((subList = element as ArrayList) != null)
            {
                ProcessArrayList(subList);
                i++;
            }
            else if ((t = element as SelectorToken) == null)
            {
                i++;
            }
            else
            {
                switch (t.Type)
                {
                    case SelectorTok.TOK_EXPRESSION:
                        subList = (ArrayList)(t.Value);
                        ProcessArrayList(subList);
                        i++;
                        break;
                    // Accepted shape: name [NOT] IN followed by a parenthesized group or a single
                    // string. Example: the tokens of "a NOT IN ('x','y')" become [a, NOT, IN,
                    // expr], and the run from a to expr is replaced by an IN operation with Not
                    // set. Its right side is the group's list, which still holds the commas.
                    case SelectorTok.TOK_KEY_IN:
                        if (i == 0)
                        {
                            Ex("Invalid selector syntax: illegal IN operation", t);
                        }
                        t0 = (SelectorToken)(toks[i - 1]);
                        int first = i - 1;

                        if (t0.Type == SelectorTok.TOK_KEY_NOT)
                        {
                            notOp = true;
                            first = i - 2;
                            if (i - 1 == 0)
                            {
                                Ex("Invalid selector syntax: illegal IN operation", t0);
                            }
                            t0 = (SelectorToken)toks[i - 2];
                        }

                        if (t0.Type != SelectorTok.TOK_NAME)
                        {
                            Ex("Invalid selector syntax: illegal IN operation", t0);
                        }

                        if (i >= toks.Count - 1)
                        {
                            Ex("Invalid selector syntax: illegal IN operation", t);
                        }
                        t1 = (SelectorToken)(toks[i + 1]);
                        int last = i + 1;
                        if (t1.Type != SelectorTok.TOK_EXPRESSION && t1.Type != SelectorTok.TOK_STRING)
                        {
                            Ex("Invalid selector syntax: illegal IN operation", t1);
                        }
                        Operation tOperation;
                        // A lone string arises when a one-element group such as "('aa')" has
                        // already been unwrapped by ProcessBeginParenthesis, so it is wrapped in a
                        // new list to match the group form.
                        if (t1.Type == SelectorTok.TOK_STRING)
                        {
                            ArrayList list = ArrayList.Synchronized(new ArrayList());
                            list.Add(t1);
                            tOperation = new Operation(SelectorTok.TOK_KEY_IN, t0, list, t.Position);
                        }
                        else
                        {
                            tOperation = new Operation(SelectorTok.TOK_KEY_IN, t0, t1.Value, t.Position);
                        }
                        tOperation.Not = notOp;
                        // Replace the elements with operation
                        for (int j = first; j <= last; j++)
                        {
                            toks.RemoveAt(first);
                        }
                        toks.Insert(first, tOperation);
                        // Continue after the operation
                        i = first + 1;
                        break;
                    // Accepted shape: name IS [NOT] NULL. NOT comes after the keyword here, unlike
                    // IN and LIKE, where NOT precedes it. Example "a IS NOT NULL" replaces four
                    // tokens with one IS operation with Not set.
                    case SelectorTok.TOK_KEY_IS:
                        // This is identifier
                        if (i == 0)
                        {
                            Ex("Invalid selector syntax: illegal IS operation", t);
                        }
                        t0 = (SelectorToken)(toks[i - 1]);
                        first = i - 1;

                        if (t0.Type != SelectorTok.TOK_NAME)
                        {
                            Ex("Invalid selector syntax: illegal IS operation", t0);
                        }

                        if (i >= toks.Count - 1)
                        {
                            Ex("Invalid selector syntax: illegal IS operation", t);
                        }
                        last = i + 1;
                        t1 = (SelectorToken)(toks[i + 1]);
                        if (t1.Type == SelectorTok.TOK_KEY_NOT)
                        {
                            notOp = true;
                            last = i + 2;
                            if (last > toks.Count - 1)
                            {
                                Ex("Invalid selector syntax: illegal IS operation", t0);
                            }
                            t1 = (SelectorToken)(toks[last]);
                        }
                        if (t1.Type != SelectorTok.TOK_KEY_NULL)
                        {
                            Ex("Invalid selector syntax: illegal IS operation", t1);
                        }
                        Operation isOperation = new Operation(SelectorTok.TOK_KEY_IS, t0, t1, t.Position);
                        isOperation.Not = notOp;
                        // Replace the elements with operation
                        for (int j = first; j <= last; j++)
                        {
                            toks.RemoveAt(first);
                        }
                        toks.Insert(first, isOperation);
                        // Continue after the operation
                        i = first + 1;
                        break;
                    // Accepted shape: name [NOT] LIKE 'pattern' [ESCAPE 'c']. The pattern token
                    // becomes the right operand as it is.
                    case SelectorTok.TOK_KEY_LIKE:
                        // This is identifier
                        if (i == 0)
                        {
                            Ex("Invalid selector syntax: illegal LIKE operation", t);
                        }
                        t0 = (SelectorToken)(toks[i - 1]);
                        first = i - 1;
                        if (t0.Type == SelectorTok.TOK_KEY_NOT)
                        {
                            notOp = true;
                            if (i - 1 == 0)
                            {
                                Ex("Invalid selector syntax: illegal LIKE operation", t0);
                            }
                            t0 = (SelectorToken)(toks[i - 2]);
                            first = i - 2;
                        }
                        if (t0.Type != SelectorTok.TOK_NAME)
                        {
                            Ex("Invalid selector syntax: illegal LIKE operation", t0);
                        }

                        if (i + 1 > toks.Count - 1)
                        {
                            Ex("Invalid selector syntax: illegal LIKE operation", t);
                        }
                        last = i + 1;
                        t1 = (SelectorToken)(toks[i + 1]);
                        if (t1.Type != SelectorTok.TOK_STRING)
                        {
                            Ex("Invalid selector syntax: illegal LIKE operation", t1);
                        }

                        // The escape operand must be a one-character string literal. EscapeIndex
                        // holds the first occurrence of that character in the pattern, and flag 4
                        // is set only when it occurs. WriteToken writes the index only when the
                        // flag is set. Example: '100\%' ESCAPE '\' gives index 3. An escape
                        // character absent from the pattern leaves the index at -1 and no flag.
                        if (i + 2 <= toks.Count - 1)
                        {
                            SelectorToken escToken = (SelectorToken)(toks[i + 2]);
                            if (escToken.Type == SelectorTok.TOK_KEY_ESCAPE)
                            {
                                last = i + 3;
                                if (i + 3 > toks.Count - 1)
                                {
                                    Ex("Invalid selector syntax: missing escape character", escToken);
                                }

                                SelectorToken tOperand = (SelectorToken)(toks[i + 3]);
                                if (tOperand.Type != SelectorTok.TOK_STRING)
                                {
                                    Ex("Invalid selector syntax: missing escape character", escToken);
                                }
                                if (((String)tOperand.Value).Length != 1)
                                {
                                    Ex("Invalid selector syntax: escape character must be a literal string of length 1", escToken);
                                }
                                String txt = (String)t1.Value;
                                char escChar = ((String)tOperand.Value)[0];
                                t1.EscapeIndex = txt.IndexOf(escChar);
                                if (t1.EscapeIndex >= 0)
                                {
                                    t1.Flags |= 4;
                                }
                            }
                        }

                        Operation likeOperation = new Operation(SelectorTok.TOK_KEY_LIKE, t0, t1, t.Position);
                        likeOperation.Not = notOp;
                        // Replace the elements with operation
                        for (int j = first; j <= last; j++)
                        {
                            toks.RemoveAt(first);
                        }
                        toks.Insert(first, likeOperation);
                        // Continue after the operation
                        i = first + 1;
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Flattens the grouped structure in place. A one-element list is replaced by its element. An
    /// expression token whose contents lift to an Operation is replaced by that Operation, so "(a
    /// IS NULL) OR b = 1" becomes [IS-operation, OR, b, =, 1]. Other expression tokens stay, but
    /// their inner lists are still flattened. The method returns the lone element when one remains,
    /// and otherwise the list.
    /// </summary>
    private object Lift(ArrayList toks)
    {
        SelectorToken t;
        ArrayList list;
        int i = 0;
        while (i < toks.Count)
        {
            object element = toks[i];
            if ((list = element as ArrayList) != null)
            {
                object newElement;
                if (list.Count == 1)
                {
                    newElement = list[0];
                }
                else
                {
                    newElement = Lift(list);
                }
                toks[i] = newElement;
                i++;
            }
            else if ((t = element as SelectorToken) == null)
            {
                i++;
            }
            else
            {
                if (t.Type == SelectorTok.TOK_EXPRESSION)
                {
                    list = (ArrayList)(t.Value);
                    object newElement = Lift(list);
                    if (newElement is Operation)
                    {
                        toks[i] = newElement;
                    }
                }
                i++;
            }
        }

        if (toks.Count == 1)
        {
            return toks[0];
        }
        return toks;
    }

    /// <summary>
    /// Splits an arithmetic token list at its lowest-precedence operator. A one-element list
    /// holding an Operation is returned as is, and a lone token is an error. The scan runs from the
    /// right, so operators of equal precedence associate to the left: "10 - 4 - 3" splits at the
    /// second minus into [10, -, 4] and [3], which folds to 3.
    /// </summary>
    private Operation SplitArithmetic(ArrayList toks)
    {
        SelectorToken t;
        if (toks.Count < 2)
        {
            if (toks[0] is Operation)
            {
                return toks[0] as Operation;
            }
            t = (SelectorToken)(toks[0]);
            throw new InvalidSelectorException("Invalid syntax", poserr + (t.Position + 1));
        }
        // Start from end of comparison expression

        int index = toks.Count - 1;
        while (index >= 0)
        {
            t = toks[index] as SelectorToken;
            if (t == null)
            {
                index--;
                continue;
            }
            // Process same precedence group
            if (t.Type == SelectorTok.TOK_PLUS || t.Type == SelectorTok.TOK_MINUS)
            {
                // A plus or minus in first position is a unary sign. It is removed, and the
                // remaining tokens become the left operand of an Operation with a null right side.
                if (index == 0)
                {
                    toks.RemoveAt(0);
                    return new Operation(t.Type, toks, null, t.Position);
                }
                if (index == toks.Count - 1)
                {
                    throw new InvalidSelectorException("Invalid syntax", poserr + (t.Position + 1));
                }
                // A sign directly after * or / belongs to the next factor, so it is not taken as
                // the split point. In "a * - b" the split falls on * instead, and its right side
                // [-, b] later becomes a unary minus.
                SelectorToken t0 = (SelectorToken)(toks[index - 1]);
                if (t0.Type != SelectorTok.TOK_DIVIDE && t0.Type != SelectorTok.TOK_MULTIPLY)
                {
                    return new Operation(toks, t.Type, index, t.Position);
                }
            }
            index--;
        }
        // With no usable plus or minus, the last * or / is the split point, so "8 / 4 * 2" is read
        // as (8 / 4) * 2. A null result means the list has no arithmetic operator at all.
        index = toks.Count - 1;
        while (index >= 0)
        {
            t = toks[index] as SelectorToken;
            if (t == null)
            {
                index--;
                continue;
            }
            // Process same precedence group
            if (t.Type == SelectorTok.TOK_MULTIPLY || t.Type == SelectorTok.TOK_DIVIDE)
            {
                if (index == 0 || index == toks.Count - 1)
                {
                    throw new InvalidSelectorException("Invalid syntax", poserr + (t.Position + 1));
                }
                return new Operation(toks, t.Type, index, t.Position);
            }
            index--;
        }
        return null;
    }

    /// <summary>
    /// The first comparison operator splits the list. The scan stops there, so later comparison
    /// operators stay inside the right operand. BETWEEN is searched only when there is no
    /// comparison, and a second BETWEEN in the same list is rejected. For NOT BETWEEN, the left
    /// operand leaves out the NOT token and Not is set. Example "x NOT BETWEEN 1 AND 5" gives left
    /// [x] and right [1, AND, 5].
    /// </summary>
    private Operation SplitOther(ArrayList toks)
    {
        SelectorToken t, t0;
        bool doBetween = false;
        int operInx = -1;
        // Find operation index
        int i = 0;
        int state = 0;

        while (i < toks.Count)
        {
            t = toks[i] as SelectorToken;
            if (t == null)
            {
                i++;
                continue;
            }
            switch (t.Type)
            {
                case SelectorTok.TOK_EQUAL:
                case SelectorTok.TOK_NOT_EQUAL:
                case SelectorTok.TOK_LESS:
                case SelectorTok.TOK_LESS_THAN:
                case SelectorTok.TOK_GREATER:
                case SelectorTok.TOK_GREATER_THAN:
                    if (state != 0)
                    {
                        throw new InvalidSelectorException("Invalid syntax", poserr + (t.Position + 1));
                    }
                    if (i == 0 || i == toks.Count - 1)
                    {
                        // A comparison in first or last position lacks an operand and is rejected,
                        // without a position.
                        throw new InvalidSelectorException("Invalid syntax");
                    }
                    state = 1;
                    operInx = i;
                    break;
            }
            if (state != 0)
                break;
            i++;
        }
        // If no comparison operation found, search for BETWEEN
        if (operInx == -1)
        {
            i = 0;
            while (i < toks.Count)
            {
                t = toks[i] as SelectorToken;
                if (t == null)
                {
                    i++;
                    continue;
                }
                switch (t.Type)
                {
                    case SelectorTok.TOK_KEY_BETWEEN:
                        if (state != 0)
                        {
                            throw new InvalidSelectorException("Invalid syntax", poserr + (t.Position + 1));
                        }
                        if (i == 0 || i == toks.Count - 1)
                        {
                            throw new InvalidSelectorException("Invalid syntax");
                        }
                        state = 1;
                        operInx = i;
                        break;
                }
                i++;
            }
        }
        if (operInx == -1)
        {
            return null;
        }

        t = (SelectorToken)(toks[operInx]);
        doBetween = false;
        switch (t.Type)
        {
            case SelectorTok.TOK_EQUAL:
            case SelectorTok.TOK_NOT_EQUAL:
            case SelectorTok.TOK_LESS:
            case SelectorTok.TOK_LESS_THAN:
            case SelectorTok.TOK_GREATER:
            case SelectorTok.TOK_GREATER_THAN:
                return new Operation(toks, t.Type, operInx, t.Position);

            case SelectorTok.TOK_KEY_BETWEEN:
                t0 = (SelectorToken)(toks[operInx - 1]);
                if (t0.Type == SelectorTok.TOK_KEY_NOT)
                {
                    if (operInx - 1 == 0)
                    {
                        throw new InvalidSelectorException("Invalid syntax");
                    }
                    doBetween = true;
                    Operation tOperation = new Operation(toks, doBetween, t.Type, 0, operInx - 2, operInx + 1, toks.Count - 1, t.Position);
                    return tOperation;
                }
                else
                {
                    Operation tOperation = new Operation(toks, doBetween, t.Type, 0, operInx - 1, operInx + 1, toks.Count - 1, t.Position);
                    return tOperation;
                }
            default:
                break;
        }
        throw new InvalidSelectorException("Invalid syntax");
    }

    /// <summary>
    /// Splits one operand, given either as a raw list or as an expression token's list. Null means
    /// the operand could not be split into a logical or comparison operation, and the caller then
    /// keeps the operand unchanged.
    /// </summary>
    private Operation SplitOperand(object obj)
    {
        Operation tOperation = null;
        if (obj is ArrayList)
        {
            tOperation = Split((ArrayList)obj);
            if (tOperation != null)
            {
                return tOperation;
            }
        }
        else
        {
            SelectorToken t;
            if ((t = obj as SelectorToken) != null)
            {
                if (t.Type == SelectorTok.TOK_EXPRESSION)
                {
                    tOperation = Split((ArrayList)(t.Value));
                    if (tOperation != null)
                    {
                        return tOperation;
                    }
                }
            }
        } // end else
        return null;
    }

    /// <summary>
    /// Splits both sides recursively. Sides that return null stay as lists for ProcessOperation,
    /// which later turns them into single elements or arithmetic trees.
    /// </summary>
    private void SplitOperation(Operation exp)
    {
        Operation newExp = SplitOperand(exp.Left);
        if (newExp != null)
        {
            exp.Left = newExp;
        }
        newExp = SplitOperand(exp.Right);
        if (newExp != null)
        {
            exp.Right = newExp;
        }
    }

    /// <summary>
    /// Logical operators are tried before comparisons and BETWEEN, which gives AND, OR and NOT
    /// lower precedence than comparisons. Null means no such operator exists at this level.
    /// </summary>
    private Operation Split(ArrayList toks)
    {
        Operation exp = SplitLogical(toks);
        if (exp == null)
        {
            exp = SplitOther(toks);
        }
        if (exp == null)
        {
            return null;
        }
        SplitOperation(exp);
        return exp;
    }

    /// <summary>
    /// Checks that the IN list alternates string, comma, string and has an odd length, then removes
    /// the commas in place. Trace [s0, c, s1, c, s2]: at i=1 a comma is removed, giving [s0, s1, c,
    /// s2]; at i=2 the next comma is removed, giving [s0, s1, s2]; the loop ends at i=3. A single
    /// string token returns its list unchanged, and a single expression token is replaced by its
    /// inner list.
    /// </summary>
    private object ProcessRightSideOfIn(object obj)
    {
        SelectorToken token;
        ArrayList list = obj as ArrayList;
        if (list == null)
        {
            throw new InvalidSelectorException("Invalid selector syntax", "Invalid right part of IN operation");
        }
        if (list.Count == 1)
        {
            token = list[0] as SelectorToken;
            if (token == null)
            {
                throw new InvalidSelectorException("Invalid selector syntax", "Invalild right part of IN operation");
            }
            if (token.Type == SelectorTok.TOK_STRING)
            {
                return list;
            }
            else if (token.Type == SelectorTok.TOK_EXPRESSION)
            {
                list = (ArrayList)token.Value;
            }
            else
            {
                throw new InvalidSelectorException("Invalid selector syntax", "Invalild right part of IN operation");
            }
        }
        // Check syntax: token, separator(comma), token...
        if (list.Count % 2 == 0)
        {
            throw new InvalidSelectorException("Invalid selector syntax", "Invalid right operand of IN operation");
        }

        for (int i = 0; i < list.Count; i++)
        {
            token = list[i] as SelectorToken;
            if (token == null)
            {
                throw new InvalidSelectorException("Invalid selector syntax", "Invalid right operand of IN operation");
            }
            if (i % 2 == 0)
            {
                if (token.Type != SelectorTok.TOK_STRING)
                {
                    throw new InvalidSelectorException("Invalid selector syntax", "Right operand of IN must be comma separated list of string literals");
                }
            }
            else
            {
                if (token.Type != SelectorTok.TOK_COMMA)
                {
                    throw new InvalidSelectorException("Invalid selector syntax", "Right operand of IN must be comma separated list of string literals");
                }
            }
        }
        // Now get rid of commas
        for (int i = 1; i < list.Count; i++)
        {
            list.RemoveAt(i);
        }
        return list;
    }

    /// <summary>
    /// Classifies an operand for the Checkop methods. Null, the missing side of a unary operation,
    /// counts as OPERAND_NULL. Comparison, logical, IN, IS, LIKE and BETWEEN operations count as
    /// OPERAND_LOGICAL, and arithmetic operations as OPERAND_ARITHMETIC. A name takes its type from
    /// the property table, or OPERAND_IDENTIFIER if it has none. Any other token, such as a comma,
    /// is a syntax error at its position.
    /// </summary>
    private SelectorOperand GetOperandType(object oper)
    {
        if (oper == null)
        {
            return SelectorOperand.OPERAND_NULL;
        }
        Operation op;
        if ((op = oper as Operation) != null)
        {
            switch (op.Op)
            {
                case SelectorTok.TOK_EQUAL:
                case SelectorTok.TOK_NOT_EQUAL:
                case SelectorTok.TOK_LESS:
                case SelectorTok.TOK_LESS_THAN:
                case SelectorTok.TOK_GREATER:
                case SelectorTok.TOK_GREATER_THAN:
                case SelectorTok.TOK_KEY_AND:
                case SelectorTok.TOK_KEY_OR:
                case SelectorTok.TOK_KEY_NOT:
                case SelectorTok.TOK_KEY_IS:
                case SelectorTok.TOK_KEY_IN:
                case SelectorTok.TOK_KEY_BETWEEN:
                case SelectorTok.TOK_KEY_LIKE:
                    return SelectorOperand.OPERAND_LOGICAL;
                case SelectorTok.TOK_KEY_NULL:
                    return SelectorOperand.OPERAND_NULL;
                case SelectorTok.TOK_PLUS:
                case SelectorTok.TOK_MINUS:
                case SelectorTok.TOK_MULTIPLY:
                case SelectorTok.TOK_DIVIDE:
                    return SelectorOperand.OPERAND_ARITHMETIC;
                default:
                    throw new InvalidSelectorException("Invalid selector syntax");
            } // end switch(op.Op)
        } // end if((op = oper as Operation) != null)
        SelectorToken t;
        if ((t = oper as SelectorToken) != null)
        {
            switch (t.Type)
            {
                case SelectorTok.TOK_NAME:
                    return (t.OperandType != SelectorOperand.OPERAND_UNKNOWN) ? t.OperandType : SelectorOperand.OPERAND_IDENTIFIER;
                case SelectorTok.TOK_STRING:
                    return SelectorOperand.OPERAND_STRING;
                case SelectorTok.TOK_KEY_NULL:
                    return SelectorOperand.OPERAND_NULL;
                case SelectorTok.TOK_NUMBER_INTEGER:
                case SelectorTok.TOK_NUMBER_FLOAT:
                    return SelectorOperand.OPERAND_NUMBER;
                case SelectorTok.TOK_KEY_TRUE:
                case SelectorTok.TOK_KEY_FALSE:
                    return SelectorOperand.OPERAND_LOGICAL;
                default:
                    throw new InvalidSelectorException("Invalid selector syntax", poserr + (t.Position + 1));
            } // end switch(t.Type)
        } // end if((t = oper as SelectorToken) != null)
        throw new InvalidSelectorException("Invalid selector syntax");
    }

    /*
     * Check is the SelectorToken is a number literal
     * @param oper SelectorToken to check
     * @return True if tken is number; otherwise, false
     */
    private bool IsNumberLiteral(object oper)
    {
        // Names and unfolded operations return false even when they are numeric, so folding only
        // takes place between literal tokens.
        SelectorToken t = oper as SelectorToken;
        if (t != null)
        {
            switch (t.Type)
            {
                case SelectorTok.TOK_NUMBER_INTEGER:
                case SelectorTok.TOK_NUMBER_FLOAT:
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finishes the operand lists that Split left behind. A one-element list becomes its element, a
    /// longer list goes through SplitArithmetic, and the right side of IN goes through
    /// ProcessRightSideOfIn. Recursion into the children comes after this step so that newly built
    /// arithmetic operations are processed too. Finally, BETWEEN must have an AND as its right
    /// side, which Split produces from "lo AND hi".
    /// </summary>
    private void ProcessOperation(Operation operation)
    {
        ArrayList toks = operation.Left as ArrayList;
        if (toks != null)
        {
            if (toks.Count == 1)
            {
                operation.Left = toks[0];
            }
            else
            {
                operation.Left = SplitArithmetic(toks);
            }
        }
        if (operation.Op == SelectorTok.TOK_KEY_IN)
        {
            operation.Right = this.ProcessRightSideOfIn(operation.Right);
        }
        else if ((toks = operation.Right as ArrayList) != null)
        {
            if (toks.Count == 1)
            {
                operation.Right = toks[0];
            }
            else
            {
                operation.Right = SplitArithmetic(toks);
            }
        }

        Operation op = null;
        if ((op = operation.Left as Operation) != null)
        {
            ProcessOperation(op);
        }
        if ((op = operation.Right as Operation) != null)
        {
            ProcessOperation(op);
        }
        if (operation.Op == SelectorTok.TOK_KEY_BETWEEN)
        {
            Operation op0 = operation.Right as Operation;
            if (op0 == null)
            {
                throw new InvalidSelectorException("Invalid selector syntax", "Invalid right part of BETWEEN operation");
            }
            if (op0.Op != SelectorTok.TOK_KEY_AND)
            {
                throw new InvalidSelectorException("Invalid selector syntax", "Invalid right part of BETWEEN operation");
            }
        }
    }

    /*
     * Check if object is TOK_KEY_TRUE (returns 1) or TOK_KEY_FALSE (returns 0)
     * @param obj Object to check as logical selector token
     * @return 0 if object is false, 1 if object is true, or -1 if object is not logical token
     */
    private int GetLogicalValue(object obj)
    {
        SelectorToken t = obj as SelectorToken;
        if (t == null)
            return -1;
        if (t.Type == SelectorTok.TOK_KEY_FALSE)
            return 0;
        if (t.Type == SelectorTok.TOK_KEY_TRUE)
            return 1;
        return -1;
    }

    /// <summary>
    /// Returns 1 for equal strings, 0 for different ones, and -1 when either side is not a string
    /// literal token. string.Equals is ordinal and case-sensitive, so 'A' compared with 'a' gives
    /// 0.
    /// </summary>
    private int CompareStrings(object left, object right)
    {
        if (left == null || right == null)
            return -1;
        SelectorToken lt = left as SelectorToken;
        SelectorToken rt = right as SelectorToken;
        if (lt == null || rt == null)
            return -1;
        if (lt.Type != SelectorTok.TOK_STRING || rt.Type != SelectorTok.TOK_STRING)
            return -1;
        string lv = (string)lt.Value;
        string rv = (string)rt.Value;
        return lv.Equals(rv) ? 1 : 0;
    }

    /*
     * Converts operand to ather operand's type
     * @param operand Operand to promote
     * @param other Other operand
     * @return converted number
     */
    private object Promote(object operand, object other)
    {
        // Converts operand to the numeric type of other (double, float, long or int) and returns
        // it unchanged when the types already match or other is of another type. Example: long 2
        // promoted against double 2.5 becomes 2.0.
        if (operand == null || other == null)
            return operand;
        // Simply exit if they are already the same class
        if (operand.GetType().Equals(other.GetType()))
            return operand;
        if (other is double)
            return Convert.ToDouble(operand);
        if (other is float)
            return Convert.ToSingle(operand);
        if (other is long)
            return Convert.ToInt64(operand);
        if (other is int)
            return Convert.ToInt32(operand);
        return operand;
    }

    /// <summary>
    /// Returns -1 unless both sides are number literals. Integer literals from ReadNumber hold
    /// longs, so two integers compare as longs. A double on either side widens both, so "2 = 2.0"
    /// gives 1.
    /// </summary>
    private int Is_equal(object left, object right)
    {
        if (!IsNumberLiteral(left) || !IsNumberLiteral(right))
            return -1;
        object lv = ((SelectorToken)left).Value;
        object rv = ((SelectorToken)right).Value;
        if (lv is double || rv is double)
        {
            lv = Convert.ToDouble(lv);
            rv = Convert.ToDouble(rv);
        }
        rv = Promote(rv, lv);
        lv = Promote(lv, rv);
        return lv.Equals(rv) ? 1 : 0;
    }

    /// <summary>
    /// After widening and promotion, the left value's type selects a long, float or double
    /// comparison. Only &lt;, &lt;=, &gt; and &gt;= are accepted, and any other operator throws
    /// EMSException. Example: "3 &lt;= 3.5" compares as doubles and gives 1.
    /// </summary>
    private int Compare(SelectorTok op, object left, object right)
    {
        if (!IsNumberLiteral(left) || !IsNumberLiteral(right))
            return -1;
        object lv = ((SelectorToken)left).Value;
        object rv = ((SelectorToken)right).Value;
        if (lv is double || rv is double)
        {
            lv = Convert.ToDouble(lv);
            rv = Convert.ToDouble(rv);
        }
        rv = Promote(rv, lv);
        lv = Promote(lv, rv);
        bool bResult = false;
        if (lv is Int32 || lv is long)
        {
            long l = Convert.ToInt64(lv);
            long r = Convert.ToInt64(rv);
            switch (op)
            {
                case SelectorTok.TOK_LESS:
                    bResult = l < r; break;
                case SelectorTok.TOK_LESS_THAN:
                    bResult = l <= r; break;
                case SelectorTok.TOK_GREATER:
                    bResult = l > r; break;
                case SelectorTok.TOK_GREATER_THAN:
                    bResult = l >= r; break;
                default:
                    throw new EMSException("Invalid operation in compare");
            } // end switch
            return bResult ? 1 : 0;
        }
        else if (lv is Single)
        {
            float l = Convert.ToSingle(lv);
            float r = Convert.ToSingle(rv);
            switch (op)
            {
                case SelectorTok.TOK_LESS:
                    bResult = l < r; break;
                case SelectorTok.TOK_LESS_THAN:
                    bResult = l <= r; break;
                case SelectorTok.TOK_GREATER:
                    bResult = l > r; break;
                case SelectorTok.TOK_GREATER_THAN:
                    bResult = l >= r; break;
                default:
                    throw new EMSException("Invalid operation in compare");
            } // end switch
            return bResult ? 1 : 0;
        }
        else
        {
            double l = Convert.ToDouble(lv);
            double r = Convert.ToDouble(rv);
            switch (op)
            {
                case SelectorTok.TOK_LESS:
                    bResult = l < r; break;
                case SelectorTok.TOK_LESS_THAN:
                    bResult = l <= r; break;
                case SelectorTok.TOK_GREATER:
                    bResult = l > r; break;
                case SelectorTok.TOK_GREATER_THAN:
                    bResult = l >= r; break;
                default:
                    throw new EMSException("Invalid operation in compare");
            } // end switch
            return bResult ? 1 : 0;
        }
    }

    /// <summary>
    /// Folds arithmetic between two number literal tokens into a new number token placed at the
    /// operation's position. It returns null when either side is not a literal, so that the
    /// operation stays in the tree.
    /// </summary>
    private SelectorToken Perform(Operation operation, SelectorTok op, object left, object right)
    {
        if (!IsNumberLiteral(left) || !IsNumberLiteral(right))
            return null;

        object lv = ((SelectorToken)left).Value;
        object rv = ((SelectorToken)right).Value;
        // When either side is a double, both are widened to double first; otherwise the right
        // side is promoted to the left's type, then the left to the (possibly promoted)
        // right's type, so both end up the same numeric type before the casts below. For example,
        // 2 + 1.5 turns long 2 into double 2.0 and yields a float token of 3.5.
        if (lv is double || rv is double)
        {
            lv = Convert.ToDouble(lv);
            rv = Convert.ToDouble(rv);
        }
        rv = Promote(rv, lv);
        lv = Promote(lv, rv);
        object val = null;
        if (rv == null)
        {
            if (op == SelectorTok.TOK_PLUS)
                return null;
            if (lv is Double)
                val = -(Double)lv;
            else if (lv is Single)
                val = -(Single)lv;
            else if (lv is Int64)
                val = -(Int64)lv;
            else if (lv is Int32)
                val = -(Int32)lv;
            else
                throw new EMSException("Invalid number object");
        }
        else
        {
            switch (op)
            {
                case SelectorTok.TOK_PLUS:
                    if (lv is Double)
                        val = (double)lv + (double)rv;
                    else if (lv is Single)
                        val = (float)lv + (float)rv;
                    else if (lv is Int64)
                        val = (Int64)lv + (Int64)rv;
                    else if (lv is Int32)
                        val = (Int32)lv + (Int32)rv;
                    break;
                case SelectorTok.TOK_MINUS:
                    if (lv is Double)
                        val = (double)lv - (double)rv;
                    else if (lv is Single)
                        val = (float)lv - (float)rv;
                    else if (lv is Int64)
                        val = (Int64)lv - (Int64)rv;
                    else if (lv is Int32)
                        val = (Int32)lv - (Int32)rv;
                    break;
                case SelectorTok.TOK_MULTIPLY:
                    if (lv is Double)
                        val = (double)lv * (double)rv;
                    else if (lv is Single)
                        val = (float)lv * (float)rv;
                    else if (lv is Int64)
                        val = (Int64)lv * (Int64)rv;
                    else if (lv is Int32)
                        val = (Int32)lv * (Int32)rv;
                    break;
                case SelectorTok.TOK_DIVIDE:
                    // Division by zero is rejected before dividing. Integer division truncates: 7
                    // / 2 gives long 3, while 7.0 / 2 gives 3.5.
                    if (Convert.ToDouble(rv) == 0.0)
                    {
                        throw new InvalidSelectorException("Division by zero", (poserr + (operation.Position + 1)));
                    }
                    if (lv is Double)
                        val = (double)lv / (double)rv;
                    else if (lv is Single)
                        val = (float)lv / (float)rv;
                    else if (lv is Int64)
                        val = (Int64)lv / (Int64)rv;
                    else if (lv is Int32)
                        val = (Int32)lv / (Int32)rv;
                    break;
            } // end switch
        }
        // A double or float result yields a float token, and a long or int result yields an
        // integer token.
        if (val is double || val is float)
        {
            return new SelectorToken(operation.Position, SelectorTok.TOK_NUMBER_FLOAT, val);
        }
        if (val is Int64 || val is Int32)
        {
            return new SelectorToken(operation.Position, SelectorTok.TOK_NUMBER_INTEGER, val);
        }

        throw new EMSException("Invalid operation in Perform arithmetic");
    }

    /// <summary>
    /// Type-checks = and &lt;&gt;, where the not parameter inverts the result for &lt;&gt;. Literal
    /// pairs fold to TRUE or FALSE: two strings, two TRUE/FALSE tokens, or two numbers. A
    /// comparison with an identifier on either side is kept for evaluation against the message,
    /// except identifier = NULL, which is rejected. Mismatched literal types, such as 'a' = 1, are
    /// errors. Null means the operation is kept.
    /// </summary>
    private object Checkop_equal(bool not, Operation operation)
    {
        int res;
        // =, <>
        object left = operation.Left;
        object right = operation.Right;
        SelectorOperand likePattern = GetOperandType(left);
        SelectorOperand righPattern = GetOperandType(right);
        switch (likePattern)
        {
            case SelectorOperand.OPERAND_IDENTIFIER:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_IDENTIFIER:
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_ARITHMETIC:
                    case SelectorOperand.OPERAND_LOGICAL:
                    case SelectorOperand.OPERAND_NUMBER:
                        // can have identifier, which is resolved based on message property
                        break;
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                }
                break;
            case SelectorOperand.OPERAND_STRING:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                    case SelectorOperand.OPERAND_STRING:
                        // Example: 'x' <> 'y' compares unequal (0), the NOT_EQUAL inversion turns
                        // this into 1, and TRUE is returned.
                        res = CompareStrings(left, right);
                        if (res >= 0)
                        {
                            if (not)
                            {
                                res = (res == 0) ? 1 : 0;
                            }
                            if (res == 1)
                            {
                                return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
                            }
                            return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
                        }
                        break;
                    case SelectorOperand.OPERAND_ARITHMETIC:
                    case SelectorOperand.OPERAND_LOGICAL:
                    case SelectorOperand.OPERAND_NUMBER:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                }
                break;
            case SelectorOperand.OPERAND_ARITHMETIC:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_LOGICAL:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                }
                break;
            case SelectorOperand.OPERAND_LOGICAL:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_ARITHMETIC:
                    case SelectorOperand.OPERAND_NUMBER:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                    case SelectorOperand.OPERAND_LOGICAL:
                        // Only the literal keywords fold here. A nested logical operation also
                        // classifies as logical, but GetLogicalValue returns -1 for it, so the
                        // comparison is kept.
                        int l = GetLogicalValue(left);
                        int r = GetLogicalValue(right);
                        if (l >= 0 && r >= 0)
                        {
                            // Check op: if not, invert the result
                            bool b = ((l == r));
                            if (not)
                                b = !b;
                            if (b)
                            {

                                return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
                            }
                            else
                            {

                                return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
                            }
                        }
                        break;
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                }
                break;

            case SelectorOperand.OPERAND_NUMBER:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_LOGICAL:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                    case SelectorOperand.OPERAND_NUMBER:
                        // Example: "1 = 1.0" gives 1 from Is_equal and folds to TRUE.
                        res = Is_equal(left, right);
                        if (res >= 0)
                        {
                            // Check op: if not, invert the result
                            if (not)
                            {
                                res = (res == 0) ? 1 : 0;
                            }
                            if (res == 1)
                            {
                                return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
                            }
                            return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
                        }
                        break;
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                }
                break;

            // NULL on the left of = or <> is always a syntax error at the operation's position.
            case SelectorOperand.OPERAND_NULL:
                throw new InvalidSelectorException("Invalid selector syntax", poserr + (operation.Position + 1));
        }
        return null;
    }

    /// <summary>
    /// Type-checks &lt;, &lt;=, &gt; and &gt;=. A string or logical left side is always rejected.
    /// An identifier may be compared with numbers, arithmetic and other identifiers. Two number
    /// literals fold through Compare, so "2 &gt; 1" becomes TRUE. Null means the operation is kept.
    /// </summary>
    private object Checkop_compare(Operation operation)
    {
        int res;
        // <, <=, >, >=
        object left = operation.Left;
        object right = operation.Right;
        SelectorOperand likePattern = GetOperandType(left);
        SelectorOperand righPattern = GetOperandType(right);
        switch (likePattern)
        {
            case SelectorOperand.OPERAND_IDENTIFIER:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_IDENTIFIER:
                    case SelectorOperand.OPERAND_ARITHMETIC:
                    case SelectorOperand.OPERAND_NUMBER:
                        // can have identifier, which is resolved based on message property
                        break;
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_LOGICAL:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                }
                break;
            case SelectorOperand.OPERAND_STRING:
                {
                    Ex("Invalid comparison operation", operation);
                    break;
                }
            case SelectorOperand.OPERAND_ARITHMETIC:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_LOGICAL:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                    case SelectorOperand.OPERAND_ARITHMETIC:
                        break;
                    case SelectorOperand.OPERAND_NUMBER:
                        break;
                }
                break;
            case SelectorOperand.OPERAND_LOGICAL:
                {
                    Ex("Invalid comparison operation", operation);
                    break;
                }
            case SelectorOperand.OPERAND_NUMBER:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_LOGICAL:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid comparison operation", operation);
                        break;
                    case SelectorOperand.OPERAND_NUMBER:
                        res = Compare(operation.Op, left, right);
                        if (res >= 0)
                        {
                            if (res == 1)
                            {
                                return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
                            }
                            return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
                        }
                        break;
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                }
                break;
            case SelectorOperand.OPERAND_NULL:
                {
                    throw new InvalidSelectorException("Invalid selector syntax", poserr + (operation.Position + 1));
                }
        }

        return null;
    }

    /// <summary>
    /// Type-checks and folds +, -, * and /. A NULL right side is accepted only for + and -, the
    /// unary form built by SplitArithmetic, and a NULL left side is never accepted. String and
    /// logical operands are rejected. A literal zero divisor fails at once with the divisor's
    /// position. Two number literals fold through Perform, so "1 + 2" becomes the integer token 3,
    /// while anything involving an identifier is kept.
    /// </summary>
    private object Checkop_arithmetic(Operation operation)
    {
        SelectorToken token = null;
        // +, -, *, /
        object left = operation.Left;
        object right = operation.Right;
        SelectorOperand likePattern = GetOperandType(left);
        SelectorOperand righPattern = GetOperandType(right);
        if (likePattern == SelectorOperand.OPERAND_NULL || righPattern == SelectorOperand.OPERAND_NULL && (operation.Op != SelectorTok.TOK_PLUS && operation.Op != SelectorTok.TOK_MINUS))
        {
            Ex("Arithmetic with NULL detected, selector is always false", operation);
        }
        if (likePattern == SelectorOperand.OPERAND_STRING || likePattern == SelectorOperand.OPERAND_LOGICAL || righPattern == SelectorOperand.OPERAND_STRING || righPattern == SelectorOperand.OPERAND_LOGICAL)
        {
            Ex("Invalid arithmetic operation, selector is always false", operation);
        }

        SelectorToken t;
        if (righPattern == SelectorOperand.OPERAND_NUMBER && (t = right as SelectorToken) != null && operation.Op == SelectorTok.TOK_DIVIDE)
        {
            double dvalue = Convert.ToDouble(t.Value);
            if (dvalue == 0.0)
            {
                throw new InvalidSelectorException("Division by zero", poserr + (t.Position + 1));
            }
        }
        switch (likePattern)
        {
            case SelectorOperand.OPERAND_NUMBER:
                switch (righPattern)
                {
                    case SelectorOperand.OPERAND_NUMBER:
                    case SelectorOperand.OPERAND_NULL:
                        token = Perform(operation, operation.Op, left, right);
                        if (token != null)
                        {
                            return token;
                        }
                        break;
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// Folds AND, OR and NOT where constants allow, checks operand types, and simplifies. NOT folds
    /// only a TRUE or FALSE operand and otherwise keeps the node, without the type checks below.
    /// Children were collapsed first, so a side such as "1 = 1" already arrives here as TRUE.
    /// </summary>
    private object Checkop_logical(Operation operation)
    {
        int lt, rt;
        // AND, OR, NOT
        object left = operation.Left;
        SelectorOperand leftPattern = GetOperandType(left);
        lt = GetLogicalValue(left);
        if (operation.Op == SelectorTok.TOK_KEY_NOT)
        {
            if (lt == 1)
            {
                return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
            }
            else if (lt == 0)
            {
                return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
            }
            else
            {
                return null;
            }
        }
        object right = operation.Right;
        SelectorOperand rightPattern = GetOperandType(right);
        rt = GetLogicalValue(right);
        if (operation.Op == SelectorTok.TOK_KEY_AND)
        {

            // For AND, a FALSE on either side makes the whole result FALSE whatever the other side
            // is, and two TRUE sides give TRUE. OR below mirrors this with TRUE and FALSE swapped.
            if (lt == 0 || rt == 0)
            {
                return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
            }
            if (lt == 1 && rt == 1)
            {
                return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
            }
        }
        else
        {
            if (lt == 1 || rt == 1)
            {
                return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
            }
            if (lt == 0 && rt == 0)
            {
                return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
            }
        }

        // Each side must be logical (an operation or TRUE/FALSE) or an identifier. Strings,
        // numbers, arithmetic and NULL are rejected, so "a AND 1" is an error.
        switch (leftPattern)
        {
            case SelectorOperand.OPERAND_IDENTIFIER:
                switch (rightPattern)
                {
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                    case SelectorOperand.OPERAND_LOGICAL:
                        break;
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_ARITHMETIC:
                    case SelectorOperand.OPERAND_NUMBER:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid logical operation", operation);
                        break;
                }
                break;
            case SelectorOperand.OPERAND_LOGICAL:
                switch (rightPattern)
                {
                    case SelectorOperand.OPERAND_STRING:
                    case SelectorOperand.OPERAND_ARITHMETIC:
                    case SelectorOperand.OPERAND_NUMBER:
                    case SelectorOperand.OPERAND_NULL:
                        Ex("Invalid logical operation", operation);
                        break;
                    case SelectorOperand.OPERAND_IDENTIFIER:
                        // can have identifier, which is resolved based on message property
                        break;
                } // end switch(rightPattern)
                break;
            case SelectorOperand.OPERAND_STRING:
            case SelectorOperand.OPERAND_ARITHMETIC:
            case SelectorOperand.OPERAND_NUMBER:
            case SelectorOperand.OPERAND_NULL:
                Ex("Invalid logical operation", operation);
                break;
        } // end switch(leftPattern)
        // Drops a neutral constant. TRUE AND x returns x, and FALSE OR x returns x. Example: "a =
        // 1 AND 1 = 1" collapses its right side to TRUE, so the AND is replaced by its left
        // operation a = 1. "a AND TRUE" returns the bare name a, which BuildTree then wraps as a =
        // TRUE.
        if (operation.Op == SelectorTok.TOK_KEY_AND)
        {
            if (lt == 1)
            {
                return operation.Right;
            }
            if (rt == 1)
            {
                return operation.Left;
            }
        }
        else
        {
            if (lt == 0)
            {
                return operation.Right;
            }
            if (rt == 0)
            {
                return operation.Left;
            }
        }
        return null;
    }

    /// <summary>
    /// Validates IN without folding anything. The left side must classify as identifier or string,
    /// and the right side must be the list produced by ProcessRightSideOfIn. The result is always
    /// null, so the operation is kept.
    /// </summary>
    private object Checkop_in(Operation operation)
    {
        // IN
        object left = operation.Left;
        object right = operation.Right;
        SelectorOperand likePattern = GetOperandType(left);
        if (likePattern != SelectorOperand.OPERAND_IDENTIFIER && likePattern != SelectorOperand.OPERAND_STRING)
        {
            Ex("Invalid left side of IN operator", operation);
        }
        if (!(right is ArrayList))
        {
            Ex("Invalid right side of IN operator", operation);
        }
        return null;
    }

    /// <summary>
    /// Only the left side is checked here. The right side is the pattern token placed there by
    /// ProcessArrayList, which already required a string literal. The result is always null.
    /// </summary>
    private object Checkop_like(Operation operation)
    {
        // LIKE
        object left = operation.Left;
        object right = operation.Right;
        SelectorOperand likePattern = GetOperandType(left);
        if (likePattern != SelectorOperand.OPERAND_IDENTIFIER && likePattern != SelectorOperand.OPERAND_STRING)
        {
            Ex("Invalid left side of LIKE operator", operation);
        }
        return null;
    }

    /// <summary>
    /// The first check accepts identifier or string classification. The second rejects any left
    /// side that is neither a name token nor an identifier, so a string literal such as 'x' IS NULL
    /// fails. The right side must be the NULL keyword token. Nothing folds, so the result is null.
    /// </summary>
    private object Checkop_is(Operation operation)
    {
        // IS [NOT] NULL
        object left = operation.Left;
        object right = operation.Right;
        SelectorOperand likePattern = GetOperandType(left);
        SelectorOperand righPattern = GetOperandType(right);
        SelectorTok leftType = SelectorTok.TOK_ZERO;
        SelectorToken tokenLeft = left as SelectorToken;
        if (tokenLeft != null) leftType = tokenLeft.Type;

        if (likePattern != SelectorOperand.OPERAND_IDENTIFIER && likePattern != SelectorOperand.OPERAND_STRING)
        {
            Ex("Invalid left side of IS operator", operation);
        }
        if (leftType != SelectorTok.TOK_NAME && likePattern != SelectorOperand.OPERAND_IDENTIFIER)
        {
            Ex("Invalid left side of IS operator", operation);
        }
        SelectorToken t = right as SelectorToken;
        if (t == null)
        {
            Ex("Invalid right side of IS operator", operation);
        }
        // Right operand can be only TOK_NULL token
        if (t.Type != SelectorTok.TOK_KEY_NULL)
        {
            Ex("Invalid right side of IS operator", operation);
        }

        return null;
    }

    /// <summary>
    /// Works in post order. A BETWEEN node is rewritten first, its children are collapsed next, and
    /// then the node itself is checked by the Checkop method that matches its operator. It returns
    /// a replacement, which is a TRUE/FALSE token, a folded number or a child, or the operation
    /// itself when nothing folds.
    /// </summary>
    private object CollapseOperation(Operation operation)
    {
        // Process BETWEEN by building AND (or OR for NOT BETWEEN) of two comparisons
        if (operation.Op == SelectorTok.TOK_KEY_BETWEEN)
        {
            // TOK_GREATER_THAN means ">=" and TOK_LESS_THAN means "<=". "x BETWEEN 1 AND 5"
            // therefore becomes (x >= 1) AND (x <= 5), and "x NOT BETWEEN 1 AND 5" becomes (x < 1)
            // OR (x > 5).
            SelectorTok tg = operation.Not ? SelectorTok.TOK_LESS : SelectorTok.TOK_GREATER_THAN;
            SelectorTok bg = operation.Not ? SelectorTok.TOK_GREATER : SelectorTok.TOK_LESS_THAN;
            SelectorTok op = operation.Not ? SelectorTok.TOK_KEY_OR : SelectorTok.TOK_KEY_AND;
            // The tested value must be numeric-like: an identifier, an arithmetic expression or a
            // number. Strings, logicals and NULL are rejected.
            SelectorOperand tstOpsType = this.GetOperandType(operation.Left);
            switch (tstOpsType)
            {
                case SelectorOperand.OPERAND_STRING:
                case SelectorOperand.OPERAND_LOGICAL:
                case SelectorOperand.OPERAND_NULL:
                    Ex("Invalid logical operation", operation);
                    break;
                case SelectorOperand.OPERAND_IDENTIFIER:
                case SelectorOperand.OPERAND_ARITHMETIC:
                case SelectorOperand.OPERAND_NUMBER:
                    break;
            }
            Operation subOp = operation.Right as Operation;
            if (subOp == null) Ex("Invalid syntax of BETWEEN operation", operation);
            if (subOp.Op != SelectorTok.TOK_KEY_AND) Ex("Invalid syntax of BETWEEN operation", operation);
            SelectorOperand subTst1OpType = this.GetOperandType(subOp.Left);
            SelectorOperand subTst2OpType = this.GetOperandType(subOp.Right);
            switch (subTst1OpType)
            {
                case SelectorOperand.OPERAND_ARITHMETIC:
                case SelectorOperand.OPERAND_NUMBER:
                case SelectorOperand.OPERAND_NULL:
                case SelectorOperand.OPERAND_IDENTIFIER:
                    break;
                default:
                    Ex("Invalid operand of BETWEEN operation", subOp.Left); break;
            }
            switch (subTst2OpType)
            {
                case SelectorOperand.OPERAND_ARITHMETIC:
                case SelectorOperand.OPERAND_NUMBER:
                case SelectorOperand.OPERAND_NULL:
                case SelectorOperand.OPERAND_IDENTIFIER:
                    break;
                default:
                    Ex("Invalid operand of BETWEEN operation", subOp.Right); break;
            }
            // A NULL bound makes the range test constant: FALSE for BETWEEN and TRUE for NOT
            // BETWEEN.
            if (subTst1OpType == SelectorOperand.OPERAND_NULL || subTst2OpType == SelectorOperand.OPERAND_NULL)
            {
                if (operation.Not)
                {
                    return new SelectorToken(SelectorTok.TOK_KEY_TRUE);
                }
                // just return false
                return new SelectorToken(SelectorTok.TOK_KEY_FALSE);
            }

            // Both comparisons share the same Left object. All three new nodes carry the Between
            // flag, which WriteOperationOperation writes as bit 2. The comparisons take the
            // position of the bounds' AND, and the new root takes that of the BETWEEN.
            Operation subOp1 = new Operation(tg, operation.Left, subOp.Left, subOp.Position);
            Operation subOp2 = new Operation(bg, operation.Left, subOp.Right, subOp.Position);
            Operation newOp = new Operation(op, subOp1, subOp2, operation.Position);
            subOp1.Between = subOp2.Between = newOp.Between = true;
            operation = newOp;
        }

        // Children are collapsed before this node is checked, so folded values are visible here.
        // In "a > 1 + 2", the right side is already the integer token 3 when Checkop_compare runs.
        Operation tOp = operation.Left as Operation;
        if (tOp != null)
            operation.Left = CollapseOperation(tOp);
        if ((tOp = operation.Right as Operation) != null)
            operation.Right = CollapseOperation(tOp);
        object op1 = null;

        switch (operation.Op)
        {
            case SelectorTok.TOK_EQUAL:
            case SelectorTok.TOK_NOT_EQUAL:
                op1 = Checkop_equal(operation.Op == SelectorTok.TOK_NOT_EQUAL, operation);
                break;
            case SelectorTok.TOK_LESS:
            case SelectorTok.TOK_LESS_THAN:
            case SelectorTok.TOK_GREATER:
            case SelectorTok.TOK_GREATER_THAN:
                op1 = Checkop_compare(operation);
                break;
            case SelectorTok.TOK_PLUS:
            case SelectorTok.TOK_MINUS:
            case SelectorTok.TOK_MULTIPLY:
            case SelectorTok.TOK_DIVIDE:
                op1 = Checkop_arithmetic(operation);
                break;
            case SelectorTok.TOK_KEY_AND:
            case SelectorTok.TOK_KEY_OR:
            case SelectorTok.TOK_KEY_NOT:
                {
                    op1 = Checkop_logical(operation);
                    break;
                }
            case SelectorTok.TOK_KEY_IN:
                op1 = Checkop_in(operation);
                break;
            case SelectorTok.TOK_KEY_IS:
                {
                    op1 = Checkop_is(operation);
                    break;
                }
            case SelectorTok.TOK_KEY_LIKE:
                op1 = Checkop_like(operation);
                break;
            case SelectorTok.TOK_KEY_BETWEEN:
                throw new InvalidSelectorException("Invalid selector syntax");
            default:
                throw new InvalidSelectorException("Invalid selector syntax");
        } // end switch
        // A null from a Checkop method means "keep this operation as it is".
        return (op1 == null) ? operation : op1;
    }

    /// <summary>
    /// Produces the tree of the selector. 
    /// </summary>
    internal void BuildTree()
    {
        // The steps must run in this order. Parentheses are grouped first, because IN needs its
        // list grouped. ProcessArrayList runs before Lift, so that groups reduced to a single
        // operation can be lifted. Then come Split, ProcessOperation for the leftover lists, and
        // CollapseOperation for type checks and folding.
        try
        {
            // An empty or whitespace-only selector leaves expressionTree null, so Wire returns
            // null and SelectorExpressionType returns TOK_ZERO.
            if (this.selector == null || this.selector.Length == 0)
            {
                return;
            }
            ProcessParenthesis();
            if (root == null)
            {
                expressionTree = null;
                return;
            }
            ArrayList rTokens = root.Value as ArrayList;
            if (rTokens == null)
            {
                throw new InvalidSelectorException("Invalid selector", "Selector can not be evaluated");
            }

            if (rTokens.Count == 0)
            {
                return;
            }

            ProcessArrayList(rTokens);
            object lifted = Lift(rTokens);
            Operation tree;

            // A list still needs splitting. A single token is compared with TRUE, and a single
            // Operation, such as the result of "a IS NULL", is used as it is.
            if (lifted is ArrayList)
            {
                tree = Split(lifted as ArrayList);
            }
            else
            {
                /*
                 * This is single element: a single token is turned into
                 * an equality operation with TRUE as the right operand.
                 */
                SelectorToken t = lifted as SelectorToken;
                if (t != null)
                {
                    tree = new Operation(SelectorTok.TOK_EQUAL, lifted, new SelectorToken(SelectorTok.TOK_KEY_TRUE), t.Position);
                }
                else
                {
                    tree = (Operation)lifted;
                }
            }
            // Null here means no operator was found, as with "a b".
            if (tree == null)
            {
                throw new InvalidSelectorException("Invalid syntax", "Selector can not be evaluated: no operations");
            }

            ProcessOperation(tree);
            object op = CollapseOperation(tree);
            // A folded constant TRUE or FALSE is kept as the whole tree. A bare name left by
            // simplification, for example from "a AND TRUE", is wrapped as name = TRUE. Any other
            // lone token is a syntax error.
            if (op != null && op != tree)
            {
                SelectorToken token = op as SelectorToken;
                if (token != null)
                {
                    if (token.Type == SelectorTok.TOK_KEY_TRUE)
                    {
                        // constant result is kept as it is
                    }
                    else if (token.Type == SelectorTok.TOK_KEY_FALSE)
                    {
                        // constant result is kept as it is
                    }
                    else if (token.Type == SelectorTok.TOK_NAME)
                    {
                        op = new Operation(SelectorTok.TOK_EQUAL, token, new SelectorToken(SelectorTok.TOK_KEY_TRUE), token.Position);
                    }
                    else
                    {
                        throw new InvalidSelectorException("Invalid selector syntax");
                    }
                }
                else if (op is Operation)
                {
                    // all right: we have operation to build the latter on
                }
                else
                {
                    throw new InvalidSelectorException("Invalid selector syntax");
                }
            }

            /*
             * The tree is built once and reused without changes.
             */
            expressionTree = op;
        }
        catch (Exception e)
        {
            // Report as syntax error
            InvalidSelectorException ex = e as InvalidSelectorException;
            // InvalidSelectorException passes through unchanged. Any other exception, such as an
            // index or cast error from malformed input, is wrapped in a generic syntax error with
            // the original attached as LinkedException.
            if (ex != null)
            {
                throw ex;
            }
            ex = new InvalidSelectorException("Invalid selector syntax");
            ex.LinkedException = e;
            throw ex;
        }

    }

    /// <summary>
    /// TOK_ZERO means no tree exists, either because BuildTree was not run or because the selector
    /// was empty. TOK_EXPRESSION means an operation tree. TOK_KEY_TRUE or TOK_KEY_FALSE means the
    /// selector folded to a constant.
    /// </summary>
    internal SelectorTok SelectorExpressionType
    {
        get
        {
            if (expressionTree == null)
            {
                return SelectorTok.TOK_ZERO;
            }
            if (expressionTree is Operation)
            {
                return SelectorTok.TOK_EXPRESSION;
            }
            SelectorToken t = expressionTree as SelectorToken;
            if (t != null)
            {
                if (t.Type == SelectorTok.TOK_KEY_TRUE || t.Type == SelectorTok.TOK_KEY_FALSE)
                {
                    return t.Type;
                }
            }
            return SelectorTok.TOK_ZERO;
        }
    }

    /// <summary>
    /// Each call builds a new stream. The stream starts with an int placeholder, followed by the
    /// serialized tree. The placeholder is then overwritten with the byte count written after it,
    /// and the stream position is put back at the end.
    /// </summary>
    internal Stream Wire
    {
        get
        {
            if (expressionTree == null)
            {
                return null;
            }
            Stream strm = new Stream();
            int ppos = strm.Position;
            strm.WriteInt(0);
            int spos = strm.Position;
            WriteOperand(strm, expressionTree);
            if (strm.Position == 0)
            {
                throw new InvalidSelectorException("Failed to serialize selector expression tree");
            }
            int position = strm.Position;
            strm.Position = ppos;
            strm.WriteInt(position - spos);
            strm.Position = position;
            return strm;
        }
    }

    /// <summary>
    /// Writes in pre-order: the operator header, then the left operand, then the right operand,
    /// each recursively.
    /// </summary>
    private void WriteOperation(Stream stream, Operation operation)
    {
        WriteOperationOperation(stream, operation);
        WriteOperand(stream, operation.Left);
        WriteOperand(stream, operation.Right);
    }

    /// <summary>
    /// Writes the operator code as one byte, then a flag byte with bit 1 for Not and bit 2 for
    /// Between. Example: "a NOT LIKE 'x'" writes flags 1. The OR node built for NOT BETWEEN writes
    /// flags 2, because it is created with Not clear and Between set.
    /// </summary>
    private void WriteOperationOperation(Stream stream, Operation operation)
    {
        stream.WriteByte((byte)operation.Op);
        int val = 0;
        if (operation.Not)
        {
            val |= 1;
        }
        if (operation.Between)
        {
            val |= 2;
        }
        stream.WriteByte((byte)val);
    }

    /// <summary>
    /// Each operand starts with a tag byte: 0 for null, which is the missing side of a unary
    /// operation, 1 for a value, and 2 for a nested operation.
    /// </summary>
    private void WriteOperand(Stream stream, object operand)
    {
        if (operand == null)
        {
            stream.WriteByte(0);
            return;
        }
        if (operand is Operation)
        {
            stream.WriteByte(2);
            WriteOperation(stream, operand as Operation);
        }
        else
        {
            stream.WriteByte(1);
            WriteValue(stream, operand);
        }
    }

    /// <summary>
    /// A value is either a single token or a list; only IN right sides are lists.
    /// </summary>
    private void WriteValue(Stream stream, object value)
    {
        if (value == null)
        {
            stream.WriteByte(0);
        }
        else if (value is SelectorToken)
        {
            WriteToken(stream, value as SelectorToken);
        }
        else if (value is ArrayList)
        {
            WriteArrayList(stream, value as ArrayList);
        }
        else
            throw new InvalidSelectorException("Invalid value detected while serializing selector");
    }

    /// <summary>
    /// A list is written as marker byte 23, a variable-length count, and then each string. Only
    /// string tokens are allowed, which matches IN lists after the commas are removed.
    /// </summary>
    private void WriteArrayList(Stream stream, ArrayList list)
    {
        stream.WriteByte(23);
        stream.WriteVarLong(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            SelectorToken t = list[i] as SelectorToken;
            if (t == null)
            {
                throw new InvalidSelectorException("Invalid object detected while serializing selector");
            }
            if (t.Type != SelectorTok.TOK_STRING)
            {
                throw new InvalidSelectorException("Invalid list token detected while serializing selector");
            }

            stream.WriteString((string)t.Value);
        }
    }

    /// <summary>
    /// Writes the token type as a byte, then a payload that depends on the type. A name writes
    /// flags, operand type, property id and text. A string writes flags, text, and the escape index
    /// only when flag 4 is set. An integer writes a long and a float writes a double. NULL, TRUE
    /// and FALSE write no payload. Any other type cannot be serialized.
    /// </summary>
    private void WriteToken(Stream stream, SelectorToken token)
    {
        stream.WriteByte((byte)token.Type);
        switch (token.Type)
        {
            case SelectorTok.TOK_NAME:
                stream.WriteByte((byte)token.Flags);
                stream.WriteByte((byte)token.OperandType);
                stream.WriteByte((byte)token.PropertyId);
                stream.WriteString((string)token.Value);
                break;
            case SelectorTok.TOK_STRING:
                stream.WriteByte((byte)token.Flags);
                stream.WriteString((string)token.Value);
                if ((token.Flags & 4) != 0)
                    stream.WriteShort((short)token.EscapeIndex);
                break;
            case SelectorTok.TOK_NUMBER_INTEGER:
                // The cast needs a boxed long. ReadNumber always stores longs, and Perform on two
                // such values produces a long as well.
                stream.WriteLong((long)token.Value);
                break;
            case SelectorTok.TOK_NUMBER_FLOAT:
                stream.WriteDouble((double)token.Value);
                break;
            case SelectorTok.TOK_KEY_NULL:
            case SelectorTok.TOK_KEY_TRUE:
            case SelectorTok.TOK_KEY_FALSE:
                break;
            default:
                throw new InvalidSelectorException("Invalid token type detected while serializing selector");
        }
    }

    /// <summary>
    /// Class representing certain operation or expression
    /// </summary>
    private class Operation
    {
        private object HasValue()
        {
            return null;
        }

        /// <summary>
        /// Unwraps a list made of exactly one expression token into that token's inner list. Any
        /// other object is returned unchanged.
        /// </summary>
        private object NormalizeExpr(object obj)
        {
            ArrayList list = obj as ArrayList;
            if (list != null)
            {
                if (list.Count == 1)
                {
                    SelectorToken token = list[0] as SelectorToken;
                    if (token != null)
                    {
                        if (token.Type == SelectorTok.TOK_EXPRESSION)
                        {
                            return token.Value;
                        }
                    }
                }
            }
            return obj;
        }
        /// <summary>
        /// Repeats the unwrapping until nothing changes, so wrappers nested several levels deep
        /// reduce to the innermost list. Lists holding one ordinary element stay lists for
        /// ProcessOperation to unpack.
        /// </summary>
        private void NormalizeExpr()
        {
            object normalized = this.NormalizeExpr(left);
            while ((normalized = this.NormalizeExpr(left)) != left)
            {
                left = normalized;
            }
            while ((normalized = this.NormalizeExpr(right)) != right)
            {
                right = normalized;
            }
        }
        /// <summary>
        /// not is set for the NOT forms of IN, IS, LIKE and BETWEEN. position is the zero-based
        /// character index used in error messages.
        /// </summary>
        private bool not = false;
        private SelectorTok op = SelectorTok.TOK_ZERO;
        private object left = null;
        private object right = null;
        internal int position = -1;
        private bool between = false;
        /// <summary>
        /// Builds a node from operands that are already formed, for example a name token and a
        /// pattern token, or a list and null for unary NOT and sign operators.
        /// </summary>
        internal Operation(SelectorTok op, object left, object right, int position)
        {
            this.op = op;
            this.left = left;
            this.right = right;
            this.position = position;
            NormalizeExpr();
        }

        /// <summary>
        /// Splits tokens around the operator at index pos: elements before it become the left list
        /// and elements after it the right list. Example: [a, =, 1] with pos 1 gives left [a] and
        /// right [1]. pos must leave at least one token on each side, or the constructor throws.
        /// </summary>
        internal Operation(ArrayList tokens, SelectorTok operation, int pos, int position)
        {
            op = operation;
            this.position = position;
            int len = tokens.Count;
            if (pos < 1 || pos >= len - 1)
            {
                throw new InvalidSelectorException("Invalid syntax");
            }
            // Fill the left operand
            ArrayList list = ArrayList.Synchronized(new ArrayList());
            for (int i = 0; i < pos; i++)
            {
                list.Add(tokens[i]);
            }
            left = list;
            // Remainder of the tokens becomes right operand
            list = ArrayList.Synchronized(new ArrayList());
            for (int i = pos + 1; i < len; i++)
            {
                list.Add(tokens[i]);
            }
            right = list;
            NormalizeExpr();
        }


        /// <summary>
        /// Copies two inclusive index ranges into new left and right lists; BETWEEN uses it. The
        /// ranges must lie in order, must not overlap, and must stay inside the token list, or the
        /// constructor throws.
        /// </summary>
        internal Operation(ArrayList tokens, bool not, SelectorTok operation, int leftStart, int leftEnd, int rightStart, int rightEnd, int position)
        {
            op = operation;
            this.not = not;
            this.position = position;
            int len = tokens.Count;
            if (leftStart < 0 || leftStart > leftEnd || leftEnd >= rightStart || rightStart > rightEnd || rightEnd > len - 1)
            {
                throw new InvalidSelectorException("Invalid syntax");
            }
            ArrayList list = ArrayList.Synchronized(new ArrayList());
            for (int i = leftStart; i <= leftEnd; i++)
            {
                list.Add(tokens[i]);
            }
            left = list;

            list = ArrayList.Synchronized(new ArrayList());
            for (int i = rightStart; i <= rightEnd; i++)
            {
                list.Add(tokens[i]);
            }
            right = list;
            NormalizeExpr();
        }
        internal object Left
        {
            get { return left; }
            set { left = value; }
        }
        internal object Right
        {
            get { return right; }
            set { right = value; }
        }
        internal SelectorTok Op { get { return op; } }
        internal bool Not { get { return not; } set { not = value; } }
        internal bool Between { get { return between; } set { between = value; } }
        internal int Position { get { return position; } }
    }
} // end class Selector

} // end namespace
