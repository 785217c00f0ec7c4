// Stand-in for InterSystems' .NET client (InterSystems.Data.CacheClient) and the Caché server:
// the server runs in this process, so the connection string names a server that is not dialled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using InterSystems.Data.CacheClient.ObjBind.MetaInfo;

namespace InterSystems.Data.CacheClient {
	public class CacheConnection {
		// server class name -> proxy type, as each proxy's static constructor registers it
		private static readonly ConcurrentDictionary<string, Type> ClientTypes = new ConcurrentDictionary<string, Type>();
		private readonly HashSet<string> validatedClasses = new HashSet<string>();
		private bool isOpen;

		public CacheConnection(string connectionString) {}

		public Assembly GeneratedAssembly { get; set; }

		public static void AddClientTypeDescr(string serverClassName, Type clientType) {
			ClientTypes[serverClassName] = clientType;
		}

		public void Open() {
			isOpen = true;
		}

		public CacheMethodSignature GetMtdSignature() {
			return new CacheMethodSignature();
		}

		// Nothing is left to do after a call to the in-process server.
		public void PostProcessing() {}

		public GenRuntimeClassDef GetGenRuntimeClassDef(string className) {
			AssertOpen();
			return new GenRuntimeClassDef(ServerClass.Find(className));
		}

		internal void AssertOpen() {
			if (!isOpen)
				throw new InvalidOperationException("The connection is not open.");
		}

		// The server class behind className; on its first use on this connection the registered
		// proxy's metadata is checked against it before any of its binding methods runs.
		internal ServerClass Bind(string className) {
			AssertOpen();
			ServerClass serverClass = ServerClass.Find(className);
			if (!validatedClasses.Contains(className) && ClientTypes.TryGetValue(className, out Type clientType)) {
				CacheObject proxy = (CacheObject)Activator.CreateInstance(clientType);
				List<string> classNames = new List<string>();
				proxy.AddToRuntimeMetaInfoClassListWrapper(classNames);
				proxy.ValidateRuntimeMetaInfoWrapper(this);
				validatedClasses.UnionWith(classNames);
			}
			return serverClass;
		}
	}
}
