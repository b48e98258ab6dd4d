// The controller's stand-in as a console program: dotnet run --project stubs/Device -- PORT [SERIAL]
using System;

using (var Controller = new Device.Controller(args[0], args.Length > 1 ? args[1] : "0000000001"))
{
    Controller.Start();
    Console.WriteLine("Listening on " + args[0] + ". Type: door N open|close, card NUMBER, salon N, off, on.");
    string Line;

    while ((Line = Console.ReadLine()) != null)
    {
        try
        {
            Controller.Type(Line);
        }
        catch (Exception)
        {
            Console.WriteLine("?");
        }
    }
}
