// Stand-in for the Caché server: ObjectScript's reading of values and the small subset of the
// language that User.CacheDirect's Execute runs (README.md says what it takes). No full interpreter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace InterSystems.Data.CacheClient {
	internal static class ObjectScript {
		// An ObjectScript error, named as <SYNTAX>.
		internal sealed class Error : Exception {
			internal Error(string name) : base(name) {}
		}

		internal static string Str(object value) {
			return value is bool flag ? (flag ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
		}

		// A whole number at the start of a text: ObjectScript reads ASCII digits only.
		internal const string LeadingWholeNumber = @"^[+-]?[0-9]+";

		// The value's leading whole number, else 0.
		internal static BigInteger Number(object value) {
			Match number = Regex.Match(Str(value), LeadingWholeNumber);
			return number.Success ? BigInteger.Parse(number.Value, CultureInfo.InvariantCulture) : BigInteger.Zero;
		}

		internal static bool Truth(object value) {
			return value is bool flag ? flag : Number(value) != 0;
		}

		internal static string Piece(string text, string delimiter, BigInteger n) {
			string[] pieces = text.Split(delimiter);
			return n >= 1 && n <= pieces.Length ? pieces[(int)n - 1] : "";
		}

		internal static string SetPiece(string text, string delimiter, BigInteger n, string value) {
			if (n < 1)
				return text;
			List<string> pieces = new List<string>(text.Split(delimiter));
			while (pieces.Count < n)
				pieces.Add("");
			pieces[(int)n - 1] = value;
			return string.Join(delimiter, pieces);
		}

		// Runs code's SET commands on the local variables in vars; throws Error where the code fails.
		// As the server compiles a line before it runs it, a syntax error anywhere leaves vars unchanged.
		internal static void Run(string code, Dictionary<string, string> vars) {
			new Parser(code, new Dictionary<string, string>(vars), true).Commands();
			new Parser(code, vars, false).Commands();
		}

		private sealed class Parser {
			private readonly string code;
			private readonly Dictionary<string, string> vars;
			private readonly bool syntaxOnly; // names never set read as "" instead of failing
			private int pos;

			internal Parser(string code, Dictionary<string, string> vars, bool syntaxOnly) {
				this.code = code;
				this.vars = vars;
				this.syntaxOnly = syntaxOnly;
			}

			private char Peek => pos < code.Length ? code[pos] : '\0';

			private bool Accept(char c) {
				if (Peek != c)
					return false;
				pos++;
				return true;
			}

			private void Expect(char c) {
				if (!Accept(c))
					throw new Error("<SYNTAX>");
			}

			private string Read(Func<char, bool> first, Func<char, bool> rest) {
				int start = pos;
				if (pos < code.Length && first(code[pos]))
					for (pos++; pos < code.Length && rest(code[pos]); pos++) {}
				return code.Substring(start, pos - start);
			}

			private string Name() {
				string name = Read(c => char.IsAsciiLetter(c) || c == '%', char.IsAsciiLetterOrDigit);
				return name.Length > 0 ? name : throw new Error("<SYNTAX>");
			}

			// SET commands, a space between commands, commas between name=expression arguments.
			internal void Commands() {
				while (Accept(' ')) {}
				while (pos < code.Length) {
					string command = Read(char.IsAsciiLetter, char.IsAsciiLetter).ToUpperInvariant();
					if (command != "S" && command != "SET")
						throw new Error("<SYNTAX>");
					Expect(' ');
					do {
						string name = Name();
						Expect('=');
						vars[name] = Expression();
					} while (Accept(','));
					if (pos < code.Length)
						Expect(' ');
					while (Accept(' ')) {}
				}
			}

			// Operands and operators strictly left to right, with no precedence.
			private string Expression() {
				string value = Operand();
				while (Peek == '_' || Peek == '+') {
					char op = code[pos++];
					string right = Operand();
					value = op == '_' ? value + right : (Number(value) + Number(right)).ToString(CultureInfo.InvariantCulture);
				}
				return value;
			}

			private string Operand() {
				if (Accept('"')) {
					StringBuilder literal = new StringBuilder();
					while (true) {
						if (pos >= code.Length)
							throw new Error("<SYNTAX>");
						char c = code[pos++];
						if (c == '"' && !Accept('"'))
							return literal.ToString();
						literal.Append(c);
					}
				}
				if (char.IsAsciiDigit(Peek))
					return Number(Read(char.IsAsciiDigit, char.IsAsciiDigit)).ToString(CultureInfo.InvariantCulture);
				if (Accept('(')) {
					string value = Expression();
					Expect(')');
					return value;
				}
				if (Accept('$'))
					return Function(Read(char.IsAsciiLetter, char.IsAsciiLetter).ToUpperInvariant());
				string name = Name();
				return vars.TryGetValue(name, out string variable) || syntaxOnly ? variable ?? "" : throw new Error("<UNDEFINED>");
			}

			private string Function(string name) {
				Expect('(');
				List<string> args = new List<string> { Expression() };
				while (Accept(','))
					args.Add(Expression());
				Expect(')');
				if ((name == "P" || name == "PIECE") && args.Count is 2 or 3)
					return Piece(args[0], args[1], args.Count == 3 ? Number(args[2]) : 1);
				if ((name == "L" || name == "LENGTH") && args.Count is 1 or 2)
					return (args.Count == 1 ? args[0].Length : args[0].Split(args[1]).Length).ToString(CultureInfo.InvariantCulture);
				throw new Error("<SYNTAX>");
			}
		}
	}
}
