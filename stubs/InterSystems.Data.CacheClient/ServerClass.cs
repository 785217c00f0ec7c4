// Stand-in for the Caché server: its classes, their objects and the datatypes of their
// properties, run in this process. Only the class User.CacheDirect is on this server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using InterSystems.Data.CacheTypes;

namespace InterSystems.Data.CacheClient {
	/// <summary>
	/// Keeps each server class's properties with their datatypes, its read-only names, and its
	/// instance and class methods as delegates. ServerObject starts every property at its
	/// datatype's initial value and routes Get, Set and Run through its class, so a &lt;name&gt;Set
	/// method takes the place of plain storage. AddProperty also registers the DisplayToLogical,
	/// LogicalToDisplay and IsValid class methods that each Datatype supplies.
	/// </summary>
	internal sealed class ServerClass {
		private static readonly Dictionary<string, ServerClass> Classes =
			new[] { UserCacheDirect.Define() }.ToDictionary(serverClass => serverClass.Name);

		internal readonly string Name;
		private readonly string[] ancestry; // the class and its superclasses, by full name
		internal readonly Dictionary<string, Datatype> Properties = new Dictionary<string, Datatype>();
		internal readonly HashSet<string> ReadOnly = new HashSet<string>();
		internal readonly Dictionary<string, Func<ServerObject, List<object>, object>> Methods =
			new Dictionary<string, Func<ServerObject, List<object>, object>>();
		internal readonly Dictionary<string, Func<List<object>, object>> ClassMethods = new Dictionary<string, Func<List<object>, object>>();

		internal ServerClass(string name, params string[] superclasses) {
			Name = name;
			ancestry = superclasses.Prepend(name).ToArray();
			ClassMethods["%ClassName"] = args => ObjectScript.Truth(args[0]) ? Name : Name.Substring(Name.LastIndexOf('.') + 1);
			ClassMethods["%IsA"] = args => ancestry.Contains(FullName(ObjectScript.Str(args[0]))) ? 1L : 0L;
		}

		internal static ServerClass Find(string name) {
			return Classes.TryGetValue(name, out ServerClass serverClass) ? serverClass
				: throw new ArgumentException($"Class {name} does not exist on the server.");
		}

		// %Name is short for %Library.Name
		private static string FullName(string name) {
			return name.StartsWith("%") && !name.Contains('.') ? "%Library." + name.Substring(1) : name;
		}

		internal void AddProperty(string name, Datatype type, bool readOnly = false) {
			Properties[name] = type;
			if (readOnly)
				ReadOnly.Add(name);
			ClassMethods[name + "DisplayToLogical"] = args => type.DisplayToLogical(args[0]);
			ClassMethods[name + "LogicalToDisplay"] = args => type.LogicalToDisplay(args[0]);
			ClassMethods[name + "IsValid"] = args => type.IsValid(args[0]);
		}

		internal object RunClassMethod(string name, List<object> args) {
			return ClassMethods.TryGetValue(name, out Func<List<object>, object> method) ? method(args) : throw Missing("method", name);
		}

		internal MissingMemberException Missing(string kind, string name) {
			return new MissingMemberException($"Class {Name} has no {kind} {name}.");
		}
	}

	internal sealed class ServerObject {
		internal readonly ServerClass Class;
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		internal ServerObject(ServerClass serverClass) {
			Class = serverClass;
			foreach (KeyValuePair<string, Datatype> property in serverClass.Properties)
				Values[property.Key] = property.Value.Initial;
		}

		internal object Get(string name) {
			return Values.TryGetValue(name, out object value) ? value : throw Class.Missing("property", name);
		}

		// A method <name>Set, where the class has one, does the setting.
		internal void Set(string name, object value) {
			if (!Values.ContainsKey(name))
				throw Class.Missing("property", name);
			if (Class.ReadOnly.Contains(name))
				throw new InvalidOperationException($"Property {name} of class {Class.Name} is read-only.");
			if (Class.Methods.TryGetValue(name + "Set", out Func<ServerObject, List<object>, object> setter))
				setter(this, new List<object> { value });
			else
				Values[name] = value;
		}

		internal object Run(string name, List<object> args) {
			return Class.Methods.TryGetValue(name, out Func<ServerObject, List<object>, object> method) ? method(this, args) : throw Class.Missing("method", name);
		}
	}

	// A property's datatype: its client type, initial value, conversions and validation.
	internal sealed class Datatype {
		private const int MaxLength = 50; // the string type's default MAXLEN

		internal static readonly Datatype String = new Datatype(ClientTypeId.tString, "",
			value => ObjectScript.Str(value), value => ObjectScript.Str(value),
			value => ObjectScript.Str(value).Length <= MaxLength ? null : $"is longer than MAXLEN {MaxLength}");

		internal static readonly Datatype Integer = new Datatype(ClientTypeId.tInt, 0L,
			value => (long)ObjectScript.Number(value), value => ObjectScript.Str(value),
			value => Regex.IsMatch(ObjectScript.Str(value), ObjectScript.LeadingWholeNumber + @"\z") ? null : "is not a whole number");

		internal static readonly Datatype Boolean = new Datatype(ClientTypeId.tBool, false,
			value => ObjectScript.Truth(value), value => ObjectScript.Str(value),
			value => ObjectScript.Str(value) is "0" or "1" ? null : "is not a boolean (1 or 0)");

		internal readonly ClientTypeId TypeId;
		internal readonly object Initial;
		internal readonly Func<object, object> DisplayToLogical;
		internal readonly Func<object, object> LogicalToDisplay;
		private readonly Func<object, string> brokenRule;

		private Datatype(ClientTypeId typeId, object initial, Func<object, object> displayToLogical,
			Func<object, object> logicalToDisplay, Func<object, string> brokenRule) {
			TypeId = typeId;
			Initial = initial;
			DisplayToLogical = displayToLogical;
			LogicalToDisplay = logicalToDisplay;
			this.brokenRule = brokenRule;
		}

		internal CacheStatus IsValid(object value) {
			string rule = brokenRule(value);
			return rule == null ? new CacheStatus() : new CacheStatus($"Value '{ObjectScript.Str(value)}' {rule}.");
		}
	}
}
