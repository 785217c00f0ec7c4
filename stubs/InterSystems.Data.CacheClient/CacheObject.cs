// Stand-in for InterSystems' .NET client (InterSystems.Data.CacheClient): the base of every proxy,
// bound to an object of the in-process stand-in server.
using System;
using System.Collections.Generic;

namespace InterSystems.Data.CacheClient {
	/// <summary>
	/// Holds the server object made by Init, which binds the class through the connection; property
	/// and method calls read the signature's arguments and store the server's result in it.
	/// </summary>
	public class CacheObject {
		private ServerObject serverObject;

		public CacheObject() {}

		public CacheConnection Connection { get; private set; }

		public void Init(CacheConnection conn, string className, params object[] args) {
			ServerClass serverClass = conn.Bind(className);
			Connection = conn;
			serverObject = new ServerObject(serverClass);
		}

		public void AssertIsConnected() {
			if (serverObject == null)
				throw new InvalidOperationException("The object is not bound to a server object.");
			Connection.AssertOpen();
		}

		public void GetPropertyS(string name, CacheMethodSignature signature) {
			signature.SetResult(serverObject.Get(name));
		}

		public void SetPropertyS(string name, CacheMethodSignature signature) {
			serverObject.Set(name, signature.Arguments[0]);
		}

		public void RunMethodS(string name, CacheMethodSignature signature) {
			signature.SetResult(serverObject.Run(name, signature.Arguments));
		}

		public static void RunClassMethodS(CacheConnection conn, string className, string methodName, CacheMethodSignature signature) {
			signature.SetResult(conn.Bind(className).RunClassMethod(methodName, signature.Arguments));
		}

		public virtual void AddToRuntimeMetaInfoClassListWrapper(List<string> list) {}

		public virtual void ValidateRuntimeMetaInfoWrapper(CacheConnection conn) {}

		public virtual string ClassServerName() {
			return serverObject?.Class.Name;
		}

		public virtual bool IsClassGeneratedImpl() {
			return false;
		}
	}
}
