// The device's console: each line read is a touch on the app (README: host commands); at the end of input it stops.
using System;
using AndroidHost;

using var host = Host.Start();
int failures = 0;
for (string line; (line = Console.In.ReadLine()) != null;)
{
    try
    {
        host.Run(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("[Host] " + e.Message);
        failures++;
    }
}
return failures == 0 ? 0 : 1;
