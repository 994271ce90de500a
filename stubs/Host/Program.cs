// Stand-in for the app's Android head (MainActivity): starts the app on the host stand-in, then
// takes a person's touches as commands from standard input until it ends.
using System;
using System.Threading;
using Stubs;

Host.Start();
Console.WriteLine("[host] app started; 'help' lists the commands");
new Thread(() =>
{
    string line;
    while (!Host.Closed && (line = Console.ReadLine()) != null)
    {
        try
        {
            Host.Command(line);
        }
        catch (Exception e)
        {
            Console.WriteLine("[host] " + e.Message);
        }
    }
    Host.Loop.Stop();
}) { IsBackground = true }.Start();
Host.Loop.Join();
