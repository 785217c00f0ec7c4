// Stand-in for InterSystems' .NET client (InterSystems.Data.CacheClient): the arguments of one call
// to the stand-in server and the value it returns, converted to the type the caller asked for.
using System.Collections.Generic;
using InterSystems.Data.CacheTypes;

namespace InterSystems.Data.CacheClient {
	/// <summary>
	/// Collects a call's arguments in order and converts the in-process server's result into the
	/// return-value object that SetReturnType picked; Clear drops both.
	/// </summary>
	public enum ClientTypeId { tString, tInt, tBool, tStatus, tVoid }

	public class CacheMethodSignature {
		internal readonly List<object> Arguments = new List<object>();

		public CacheReturnValue ReturnValue { get; private set; }

		public void SetReturnType(CacheConnection conn, ClientTypeId type) {
			ReturnValue = type switch {
				ClientTypeId.tString => new CacheStringReturnValue(),
				ClientTypeId.tInt => new CacheIntReturnValue(),
				ClientTypeId.tBool => new CacheBooleanReturnValue(),
				ClientTypeId.tStatus => new CacheStatusReturnValue(),
				_ => null,
			};
		}

		public void Add(object value, bool byRef) {
			Arguments.Add(value);
		}

		public void Clear() {
			Arguments.Clear();
			ReturnValue = null;
		}

		internal void SetResult(object value) {
			ReturnValue?.Set(value);
		}
	}

	public abstract class CacheReturnValue {
		internal abstract void Set(object value);
	}

	public class CacheStringReturnValue : CacheReturnValue {
		public string Value { get; private set; }
		internal override void Set(object value) { Value = ObjectScript.Str(value); }
	}

	public class CacheIntReturnValue : CacheReturnValue {
		public long? Value { get; private set; }
		internal override void Set(object value) { Value = (long)ObjectScript.Number(value); }
	}

	public class CacheBooleanReturnValue : CacheReturnValue {
		public bool? Value { get; private set; }
		internal override void Set(object value) { Value = ObjectScript.Truth(value); }
	}

	public class CacheStatusReturnValue : CacheReturnValue {
		public CacheStatus Value { get; private set; }
		internal override void Set(object value) { Value = (CacheStatus)value; }
	}
}
