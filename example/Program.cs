// The library used as a caller uses it: dotnet run --project example -- PORT CARDS.db
using System;
using System.Linq;
using PRL0HA216V1;

// Both arguments are required; a missing one throws before the SDK is built.
string Port = args[0], Cards = args[1];
var SDK = new SDK(Port, 3, Cards);

SDK.DataSent += (Sender, Line) => Console.WriteLine("sent: " + Line);
SDK.DataReceived += (Sender, Line) => Console.WriteLine("received: " + Line);
SDK.PortConnected += (Sender) => Console.WriteLine("PortConnected");
SDK.PortDisconnected += (Sender) => Console.WriteLine("PortDisconnected");
SDK.MessageShown += (Sender) => Console.WriteLine("MessageShown");
SDK.SalonShown += (Sender) => Console.WriteLine("SalonShown");
SDK.SalonChanged += (Sender) => Console.WriteLine("SalonChanged: " + SDK.SelectedSalon.Name);
SDK.SalonSelected += (Sender) => Console.WriteLine("SalonSelected: " + SDK.SelectedSalon.Name);
SDK.Saved += (Sender) => Console.WriteLine("Saved");
SDK.Refreshed += (Sender) =>
{
    Console.WriteLine("Refreshed");

    foreach (var Door in SDK.Doors)
    {
        // Door.Index is 1-based, the same numbers typed in the commands below, and the keys are
        // printed by number in slot order.
        Console.WriteLine("door " + Door.Index + ": " + Door.Operation + ", lock " + Door.Lock + ", keys " + string.Join(" ", Door.Keys.Select((Key) => Key.Number)));
    }
};
SDK.Reader.CardRecevied += (Sender, Number) => Console.WriteLine("CardRecevied: " + Number);
SDK.Reader.EnabledUpdated += (Sender) => Console.WriteLine("EnabledUpdated: " + SDK.Reader.Enabled);
SDK.DateTime.TimeUpdated += (Sender) => Console.WriteLine("TimeUpdated");
SDK.DateTime.DateUpdated += (Sender) => Console.WriteLine("DateUpdated");

// The door events are hooked on each door before Start, so they are in place before any device
// message can arrive.
foreach (var Door in SDK.Doors)
{
    Door.DoorOpened += (Sender) => Console.WriteLine("DoorOpened: " + ((Door)Sender).Index);
    Door.DoorClosed += (Sender) => Console.WriteLine("DoorClosed: " + ((Door)Sender).Index);
}

SDK.Load();
SDK.Start();
Console.WriteLine("Type: refresh, operation D open|command, lock D N, key D S NUMBER, name H TEXT, save, open D SECONDS, close D SECONDS, message ICON TEXT, salon SECONDS, reader on|off, reset, add NUMBER..., merge FILE, quit.");
string Line;

while ((Line = Console.ReadLine()) != null)
{
    // An empty line leaves Words empty, so Words[0] throws and the catch below prints it. A first
    // word that no case matches is ignored.
    string[] Words = Line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);

    try
    {
        switch (Words[0])
        {
            case "refresh":
                SDK.Refresh();
                break;
            case "operation":
                // Door numbers are typed 1-based, so door 1 is Doors[0]. The operation name is
                // matched ignoring case, so "open" gives DoorOperation.Open.
                SDK.Doors[int.Parse(Words[1]) - 1].Operation = Enum.Parse<DoorOperation>(Words[2], true);
                break;
            case "lock":
                SDK.Doors[int.Parse(Words[1]) - 1].Lock = int.Parse(Words[2]);
                break;
            case "key":
                // This sets slot S of door D. Save writes the slots to the device, as
                // SaveWritesTheDoorsAndTheHallNames checks.
                SDK.Doors[int.Parse(Words[1]) - 1].Keys[int.Parse(Words[2]) - 1] = new PRL0HA216V1.Data.Card(Words[3]);
                break;
            case "name":
                // The line was split on runs of spaces, so a name typed with double spaces is
                // joined back with single ones.
                SDK.Salons[int.Parse(Words[1]) - 1].Name = string.Join(" ", Words.Skip(2));
                break;
            case "save":
                SDK.Save();
                break;
            case "open":
            case "close":
                // The command word itself names the DoorAction. uint.Parse rejects a negative
                // number of seconds.
                SDK.Doors[int.Parse(Words[1]) - 1].Open(Enum.Parse<DoorAction>(Words[0], true), uint.Parse(Words[2]));
                break;
            case "message":
                // The message is sent with a fixed delay of 5, and ICON is matched to
                // MessageBoxIcon ignoring case.
                SDK.ShowMessage(string.Join(" ", Words.Skip(2)), 5, Enum.Parse<MessageBoxIcon>(Words[1], true));
                break;
            case "salon":
                SDK.ShowSalon(int.Parse(Words[1]));
                break;
            case "reader":
                // Any word other than "on" means off.
                SDK.Reader.Enabled = Words[1] == "on";
                SDK.Reader.SetEnabled();
                break;
            case "reset":
                SDK.Reset();
                break;
            case "add":
                // Load runs again after each change to the card file, as the tests do before a
                // card from it can raise CardRecevied.
                Card.Copy(Cards, Words.Skip(1).ToList());
                SDK.Load();
                break;
            case "merge":
                Card.Copy(Cards, Words[1]);
                SDK.Load();
                break;
            case "quit":
                // Stop also runs after the loop when input ends without quit.
                SDK.Stop();
                return;
        }
    }
    catch (Exception e)
    {
        // A bad number, a door or slot out of range, or an unknown enum name all land here, and
        // the loop goes on.
        Console.WriteLine("? " + e.Message);
    }
}

SDK.Stop();
