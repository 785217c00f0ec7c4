// Runs one command on a CacheDirect object, with P0, P1, ... from the arguments that follow it.
using System;
using InterSystems.Data.CacheClient;
using User;

if (args.Length is 0 or > 11) {
	Console.Error.WriteLine("usage: dotnet run --project example -- \"<command>\" [P0 [P1 ... [P9]]]");
	return 2;
}
CacheConnection conn = new CacheConnection("Server=localhost; Port=1972; Namespace=USER");
conn.Open();
CacheDirect direct = new CacheDirect(conn);
for (int i = 1; i < args.Length; i++)
	typeof(CacheDirect).GetProperty("P" + (i - 1)).SetValue(direct, args[i]);
Console.WriteLine($"Execute: {direct.Execute(args[0])}");
Console.WriteLine($"Value: {direct.Value}");
Console.WriteLine($"Error: {direct.Error}");
Console.WriteLine($"ErrorName: {direct.ErrorName}");
return 0;
