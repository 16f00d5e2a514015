using System.Linq;
using System.Text;

namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of label node.
    /// </summary>
    public class LabelProxy : VisualProxy //Label
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal LabelProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.Label)
        {
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            set
            {
                // A null text is replaced with the visible marker "<null>", so a missing value
                // shows up on screen instead of being sent as null.
                this.SetProperty("Text", value ?? "<null>");
            }
        }

        /// <summary>
        /// Sets the color of the text in format #RRGGBB or #RRGGBBAA
        /// </summary>
        /// <value>The color of the text.</value>
        public string TextColor
        {
            set
            {
                this.SetProperty("TextColor", value);
            }
        }

        /// <summary>
        /// Sets the maximum amount of text lines
        /// </summary>
        /// <value>The maximum amount of lines.</value>
        public int MaxLines
        {
            set
            {
                this.SetProperty("MaxLines", value);
            }
        }

        /// <summary>
        /// Escapes BB markup specific control characters
        /// </summary>
        /// <param name="_sInput">The string to escape</param>
        /// <returns>The escaped string</returns>
        public static string EscapeBBControlChars(string _sInput)
        {
            // Null and empty input both give an empty string, never null.
            if (string.IsNullOrEmpty(_sInput))
                return string.Empty;

            // Each bracket is wrapped in brackets, so "[b]" becomes "[[]b[]]" and is shown
            // literally instead of being read as markup.
            const string cleft = @"[[]";
            const string cright = @"[]]";
            const char left = '[';
            const char right = ']';

            // The extra capacity leaves room for about ten escaped brackets, each adding two
            // characters, before the builder has to grow.
            var sb = new System.Text.StringBuilder(_sInput.Length + 3 * 10);

            for (var i = 0; i < _sInput.Length; i++)
            {
                if (_sInput[i] == left)
                    sb.Append(cleft);
                else if (_sInput[i] == right)
                    sb.Append(cright);
                else
                    sb.Append(_sInput[i]);
            }

            return sb.ToString();
        }
    }
}
