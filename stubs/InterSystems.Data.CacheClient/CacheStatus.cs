// Stand-in for InterSystems' .NET client (InterSystems.Data.CacheTypes): the status a server method
// returns, OK or the reason it is not.
namespace InterSystems.Data.CacheTypes {
	public class CacheStatus {
		public CacheStatus() {}

		public CacheStatus(string message) {
			Message = message;
		}

		public bool IsOK => Message == null;

		public string Message { get; }
	}
}
