// Stand-in for the Caché server: its class User.CacheDirect, whose .NET proxy is src/CacheDirect.cs.
using System.Collections.Generic;
using System.Linq;

namespace InterSystems.Data.CacheClient {
	internal static class UserCacheDirect {
		// the properties that Execute's local variables start from and go back into, each local named in capitals
		private static readonly string[] LocalProperties = { "P0", "P1", "P2", "P3", "P4", "P5", "P6", "P7", "P8", "P9", "PDELIM", "PLIST", "Value" };

		internal static ServerClass Define() {
			ServerClass serverClass = new ServerClass("User.CacheDirect", "%Library.RegisteredObject");
			foreach (string name in LocalProperties.Append("Code"))
				serverClass.AddProperty(name, Datatype.String);
			serverClass.AddProperty("ErrorName", Datatype.String, readOnly: true);
			serverClass.AddProperty("Error", Datatype.Integer, readOnly: true);
			serverClass.AddProperty("ExecFlag", Datatype.Boolean);
			serverClass.Methods["Execute"] = (self, args) => Execute(self, ObjectScript.Str(args[0]));
			serverClass.Methods["ExecFlagSet"] = (self, args) => ObjectScript.Truth(args[0]) ? Execute(self, ObjectScript.Str(self.Values["Code"])) : null;
			serverClass.Methods["ErrorGet"] = (self, args) => self.Values["Error"];
			serverClass.Methods["ErrorNameGet"] = (self, args) => self.Values["ErrorName"];
			serverClass.Methods["getPLIST"] = (self, args) => ObjectScript.Piece(PList(self), PDelim(self), ObjectScript.Number(args[0]));
			serverClass.Methods["setPLIST"] = (self, args) =>
				self.Values["PLIST"] = ObjectScript.SetPiece(PList(self), PDelim(self), ObjectScript.Number(args[0]), ObjectScript.Str(args[1]));
			return serverClass;
		}

		private static string PList(ServerObject self) => ObjectScript.Str(self.Values["PLIST"]);

		private static string PDelim(ServerObject self) => ObjectScript.Str(self.Values["PDELIM"]);

		// Runs command on the object's values; Error and ErrorName tell how it went, and Error is returned.
		private static object Execute(ServerObject self, string command) {
			Dictionary<string, string> vars = LocalProperties.ToDictionary(name => name.ToUpperInvariant(), name => ObjectScript.Str(self.Values[name]));
			string errorName = "";
			try {
				ObjectScript.Run(command, vars);
			} catch (ObjectScript.Error error) {
				errorName = error.Message;
			}
			foreach (string name in LocalProperties)
				self.Values[name] = vars[name.ToUpperInvariant()];
			self.Values["Error"] = errorName == "" ? 0L : 1L;
			self.Values["ErrorName"] = errorName;
			return self.Values["Error"];
		}
	}
}
