using System;
using System.Linq;
using System.Text;

namespace AGATHA_ResultViews.FormatResults
{
    public class KeyValueParameter : Parameter
    {
        private string _value;
        public string Value {
            get { return _value; }
            set { SetField(ref _value, value); }
        }

        public KeyValueParameter(string name, string value, string displayName, string extDisplayName = "", bool set = false, ParamFlags paramFlag = ParamFlags.NotRequired) :
            base(name, displayName, extDisplayName, set, paramFlag)
        {
            Value = value;
        }

        /// <summary>
        /// A null Value makes the parameter produce an empty string, so it adds nothing to the
        /// command line.
        /// </summary>
        public override string ToString()
        {
            return (Value == null ? "" : Name + " " + QuoteArg(Value));
        }

        /// <summary>
        /// Quote the argument so it is correctly parsed when passed in the shell
        /// </summary>
        /// <param name="arg">argument</param>
        /// <returns>quoted argument</returns>
        public static string QuoteArg(string arg)
        {
            // Only a space triggers quoting. A value with tabs or quote characters but no space is
            // returned unchanged.
            if (!arg.Contains(" "))
                return arg; //no space nothing to do

            StringBuilder args = new StringBuilder();

            // Surround the whole argument with quotes
            args.Append('\"');
            // Backslashes stay literal unless they come before a quote or the closing quote.
            // Example: a b\"c becomes "a b\\\"c".
            for (int i = 0; i < arg.Length; i++)
            {
                var backslashCount = 0;

                // Count consecutive backslashes
                while (i < arg.Length && arg[i] == '\\')
                {
                    backslashCount++;
                    i++;
                }

                // Trailing backslashes are doubled so the closing quote added below is not
                // escaped. Example: a b\ becomes "a b\\".
                if (i == arg.Length)
                {
                    // Escape any trailing backslashes
                    args.Append('\\', 2 * backslashCount);
                    break;
                }

                // 2n+1 backslashes: n escaped backslashes followed by one that escapes the quote.
                if (arg[i] == '"')
                {
                    // Escape any preceding backslashes and the quote
                    args.Append('\\', 2 * backslashCount + 1);
                    args.Append(arg[i]);
                }
                else
                {
                    // Output any backslashes and the following character
                    args.Append('\\', backslashCount);
                    args.Append(arg[i]);
                }
            }
            args.Append('\"');

            return args.ToString();
        }
    }
}
