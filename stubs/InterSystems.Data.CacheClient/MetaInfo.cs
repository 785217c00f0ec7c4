// Stand-in for InterSystems' .NET client (InterSystems.Data.CacheClient.ObjBind.MetaInfo): the
// proxy's metadata and its check against the stand-in server's class. The proxy's checksums are
// not recomputed: the check compares property names and types and method names only.
using System;
using System.Collections.Generic;

namespace InterSystems.Data.CacheClient.ObjBind.MetaInfo {
	public enum ClientObjTypeId { clientObjTypeIdNone }

	public class PropertyInfo {
		public PropertyInfo(string name, ClientTypeId typeId, ClientObjTypeId objTypeId, long checkSum) {
			Name = name;
			TypeId = typeId;
		}

		internal string Name { get; }
		internal ClientTypeId TypeId { get; }
	}

	public class GenRuntimeClassDef {
		private readonly ServerClass serverClass;

		internal GenRuntimeClassDef(ServerClass serverClass) {
			this.serverClass = serverClass;
		}

		public bool Validate(long classCheckSum, List<PropertyInfo> properties, Dictionary<string, int> methodCheckSums,
			Dictionary<string, int> queryCheckSums, List<PropertyInfo> allProperties) {
			foreach (PropertyInfo property in properties) {
				if (!serverClass.Properties.TryGetValue(property.Name, out Datatype type) || type.TypeId != property.TypeId)
					throw new InvalidOperationException($"Property {property.Name} differs from class {serverClass.Name} on the server.");
			}
			foreach (string method in methodCheckSums.Keys) {
				if (!serverClass.Methods.ContainsKey(method) && !serverClass.ClassMethods.ContainsKey(method))
					throw new InvalidOperationException($"Method {method} is not in class {serverClass.Name} on the server.");
			}
			return true;
		}
	}
}
