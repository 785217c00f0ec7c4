/*
 * Drives the CacheDirect proxy against the in-process server. The tests cover property round
 * trips, Execute's SET commands, PLIST pieces, error reporting, the ExecFlag trigger, class
 * methods, and per-property conversion and validation. xUnit builds a new instance for each fact,
 * so every test opens its own connection.
 */
using InterSystems.Data.CacheClient;
using InterSystems.Data.CacheTypes;
using User;
using Xunit;

namespace Tests {
	public class CacheDirectTests {
		private readonly CacheConnection conn = new CacheConnection("Server=localhost; Port=1972; Namespace=USER");

		public CacheDirectTests() {
			conn.Open();
		}

		[Fact]
		public void PropertiesSetOnTheProxyReadBackFromTheServerObject() {
			CacheDirect direct = new CacheDirect(conn);
			direct.P0 = "abc";
			direct.PLIST = "a^b";
			direct.Code = "S VALUE=1";
			Assert.Equal(("abc", "a^b", "S VALUE=1"), (direct.P0, direct.PLIST, direct.Code));
		}

		[Fact]
		public void ExecuteRunsSetCommandsOnTheProperties() {
			CacheDirect direct = new CacheDirect(conn);
			direct.P0 = "abc";
			direct.P1 = "def";
			// "abc"_"def" concatenates to "abcdef", and Execute gives back Error, which is 0 when
			// no ObjectScript error is thrown.
			Assert.Equal(0, direct.Execute("S VALUE=P0_P1"));
			Assert.Equal("abcdef", direct.Value);
			Assert.Equal((0L, ""), (direct.Error, direct.ErrorName));
			direct.P0 = "\u0664\u0662"; // digits, but not ObjectScript's: no leading number
			// Number finds no ASCII digits at the start of P0, so it counts as 0 and 0+1 gives
			// "1".
			Assert.Equal(0, direct.Execute("S VALUE=P0+1"));
			Assert.Equal("1", direct.Value);
		}

		[Fact]
		public void ExecuteTakesPiecesOfPlistByPdelim() {
			CacheDirect direct = new CacheDirect(conn);
			direct.PLIST = "x,y,z";
			direct.PDELIM = ",";
			// The command is upper-cased before the check, so "s" passes; piece 2 of "x,y,z" split
			// on "," is "y".
			direct.Execute("s VALUE=$P(PLIST,PDELIM,2)");
			Assert.Equal("y", direct.Value);
		}

		[Fact]
		public void ExecuteReportsASyntaxErrorAndAGoodRunClearsIt() {
			CacheDirect direct = new CacheDirect(conn);
			// WRITE is neither S nor SET, so the parser throws <SYNTAX> and Error becomes 1.
			Assert.Equal(1, direct.Execute("WRITE 1"));
			Assert.Equal((1L, "<SYNTAX>"), (direct.Error, direct.ErrorName));
			// Execute writes Error and ErrorName on every run, so a good run resets both.
			Assert.Equal(0, direct.Execute("SET VALUE=1"));
			Assert.Equal((0L, ""), (direct.Error, direct.ErrorName));
		}

		[Fact]
		public void SettingExecFlagRunsCode() {
			CacheDirect direct = new CacheDirect(conn);
			direct.Code = "S VALUE=\"ran\"";
			// ExecFlagSet runs Code instead of storing the flag, so ExecFlag keeps its initial
			// false.
			direct.ExecFlag = true;
			Assert.Equal("ran", direct.Value);
			Assert.False(direct.ExecFlag);
		}

		[Fact]
		public void PlistPiecesAreReadAndWrittenWithPadding() {
			CacheDirect direct = new CacheDirect(conn);
			direct.PDELIM = "^";
			direct.PLIST = "a^b";
			// "a^b" has 2 pieces, padded to 4 with empty ones, giving "a^b^^d"; piece 5 is out of
			// range and reads "".
			direct.setPLIST(4, "d");
			Assert.Equal("a^b^^d", direct.PLIST);
			Assert.Equal("b", direct.getPLIST(2));
			Assert.Equal("", direct.getPLIST(5));
		}

		[Fact]
		public void ErrorGetAndErrorNameGetTellAFailedRun() {
			CacheDirect direct = new CacheDirect(conn);
			// The syntax-only pass reads NOTSET as "", but the real run throws <UNDEFINED>.
			direct.Execute("S VALUE=NOTSET");
			Assert.Equal((1L, "<UNDEFINED>"), (direct.ErrorGet(), direct.ErrorNameGet()));
		}

		[Fact]
		public void ClassNameAndAncestry() {
			Assert.Equal("User.CacheDirect", CacheDirect.SysClassName(conn, true));
			Assert.Equal("CacheDirect", CacheDirect.SysClassName(conn, false));
			// %RegisteredObject expands to %Library.RegisteredObject, which is in the class's
			// ancestry.
			Assert.Equal(1, CacheDirect.SysIsA(conn, "%RegisteredObject"));
			Assert.Equal(0, CacheDirect.SysIsA(conn, "%Library.Persistent"));
		}

		[Fact]
		public void StringPropertiesConvertUnchangedAndAreValidUpToMaxlen() {
			Assert.Equal("a b", CacheDirect.P0DisplayToLogical(conn, "a b"));
			Assert.Equal("a b", CacheDirect.ValueLogicalToDisplay(conn, "a b"));
			Assert.True(CacheDirect.CodeIsValid(conn, new string('x', 50)).IsOK);
			CacheStatus refused = CacheDirect.CodeIsValid(conn, new string('x', 51));
			Assert.False(refused.IsOK);
			Assert.Contains("MAXLEN 50", refused.Message);
		}

		[Fact]
		public void ErrorIsAnInteger() {
			Assert.Equal(42, CacheDirect.ErrorDisplayToLogical(conn, "42"));
			Assert.Equal("42", CacheDirect.ErrorLogicalToDisplay(conn, 42));
			Assert.True(CacheDirect.ErrorIsValid(conn, "42").IsOK);
			CacheStatus refused = CacheDirect.ErrorIsValid(conn, "4.2");
			Assert.False(refused.IsOK);
			Assert.Contains("'4.2' is not a whole number", refused.Message);
			// The pattern ends in \z, so a trailing newline fails, and only ASCII 0-9 count as
			// digits.
			Assert.False(CacheDirect.ErrorIsValid(conn, "42\n").IsOK);
			Assert.False(CacheDirect.ErrorIsValid(conn, "\u0664\u0662").IsOK);
		}

		[Fact]
		public void ExecFlagIsABoolean() {
			Assert.True(CacheDirect.ExecFlagDisplayToLogical(conn, "1"));
			Assert.False(CacheDirect.ExecFlagDisplayToLogical(conn, "0"));
			Assert.Equal("1", CacheDirect.ExecFlagLogicalToDisplay(conn, true));
			Assert.Equal("0", CacheDirect.ExecFlagLogicalToDisplay(conn, false));
			Assert.True(CacheDirect.ExecFlagIsValid(conn, "0").IsOK);
			CacheStatus refused = CacheDirect.ExecFlagIsValid(conn, "yes");
			Assert.False(refused.IsOK);
			Assert.Contains("'yes' is not a boolean", refused.Message);
		}

		[Fact]
		public void TheShippedProxyMatchesTheServerClass() {
			// With no assertion, this passes as long as the check throws nothing.
			CacheDirect.ValidateRuntimeMetaInfo(conn);
		}
	}
}
