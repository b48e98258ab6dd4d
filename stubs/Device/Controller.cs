// Stand-in for the door and hall controller, a device that is not rebuilt here. Given the port
// path that the library is to open, it makes a pseudo-terminal pair with socat (PORT for the
// library, PORT.device for itself), speaks the library's wire format on it, answers each command
// with one line written on its own, and keeps the state that the commands set.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Device
{
    public class Controller : IDisposable
    {
        public string Serial;
        public string Time;
        public string Date;
        public string Screen;
        public string[] Operations = new string[4];
        public string[] Locks = new string[4];
        public string[] Statuses = new string[4];
        public string[] Masters = new string[20];
        public string[] Salons = new string[4];
        public bool ReaderEnabled;
        public bool Online = true;

        private string Port;
        private Process Socat;
        private SerialPort SerialPort;

        public Controller(string Port, string Serial)
        {
            this.Port = Port;
            this.Serial = Serial;
            this.Reset();
        }

        public void Start()
        {
            this.Socat = Process.Start("socat", "pty,raw,echo=0,link=" + this.Port + " pty,raw,echo=0,link=" + this.Port + ".device");

            for (int i = 0; i < 50 && !(File.Exists(this.Port) && File.Exists(this.Port + ".device")); i++)
            {
                Thread.Sleep(100);
            }

            this.SerialPort = new SerialPort(this.Port + ".device");
            this.SerialPort.Open();
            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.SerialPort?.Close();

            if (this.Socat != null && !this.Socat.HasExited)
            {
                this.Socat.Kill();
                this.Socat.WaitForExit();
            }
        }

        /// <summary>
        /// A line typed on the console: door N open|close, card NUMBER, salon N, off, on.
        /// </summary>
        public void Type(string Line)
        {
            string[] Words = Line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);

            switch (Words[0])
            {
                case "door":
                    this.Statuses[int.Parse(Words[1]) - 1] = Words[2].ToUpper();
                    this.Write("CMD;ID=000;NAME=DOOR;INDEX=" + Words[1] + ";STATUS=" + Words[2].ToUpper());
                    break;
                case "card":
                    this.Write("CMD;ID=000;NAME=CARD;VALUE=" + Words[1]);
                    break;
                case "salon":
                    this.Write("CMD;ID=000;NAME=SALON;INDEX=" + Words[1]);
                    break;
                case "off":
                    this.Online = false;
                    break;
                case "on":
                    this.Online = true;
                    break;
            }
        }

        private void Reset()
        {
            for (int i = 0; i < 4; i++)
            {
                this.Operations[i] = "COMMAND";
                this.Locks[i] = "1";
                this.Statuses[i] = "CLOSE";
            }

            Array.Fill(this.Masters, null);
            this.ReaderEnabled = false;
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    string Line = this.SerialPort.ReadLine();

                    if (!this.Online) continue;

                    Console.WriteLine("<- " + Line);
                    var Fields = new Dictionary<string, string>();

                    foreach (string Field in Line.TrimEnd('\r').Split(';'))
                    {
                        int Separator = Field.IndexOf('=');

                        if (Separator > 0) Fields[Field.Substring(0, Separator)] = Field.Substring(Separator + 1);
                    }

                    string Value;

                    try
                    {
                        Value = this.Answer(Fields);
                    }
                    catch (Exception)
                    {
                        Value = "ERROR";
                    }

                    this.Write("CMD;ID=" + Fields.GetValueOrDefault("ID") + ";VALUE=" + Value);
                }
            }
            catch (Exception)
            {
                // The port was closed.
            }
        }

        private string Answer(Dictionary<string, string> Fields)
        {
            string Value;

            switch (Fields["NAME"])
            {
                case "SERIAL":
                    return this.Serial;
                case "TIME":
                    this.Time = Fields["VALUE"];
                    return "OK";
                case "DATE":
                    this.Date = Decode(Fields["VALUE"]);
                    this.Show("date: " + this.Date);
                    return "OK";
                case "DOOR":
                    int Door = Index(Fields, 4);

                    if (Fields.TryGetValue("ACTION", out Value))
                    {
                        this.Show("door " + (Door + 1) + ": " + Value + " for " + Fields["DELAY"] + " s");
                        return "OK";
                    }

                    if (Fields.ContainsKey("STATUS")) return this.Statuses[Door];

                    string[] Values = Fields.ContainsKey("LOCK") ? this.Locks : this.Operations;
                    Value = Fields.ContainsKey("LOCK") ? Fields["LOCK"] : Fields["OPERATION"];

                    if (Value == "?") return Values[Door];

                    Values[Door] = Value;
                    return "OK";
                case "MASTER":
                    int Master = Index(Fields, 20);

                    if (!Fields.TryGetValue("VALUE", out Value)) return this.Masters[Master] ?? "NONE";

                    this.Masters[Master] = Value == "0000000000" ? null : Value;
                    return "OK";
                case "SALON":
                    if (Fields.TryGetValue("DELAY", out Value))
                    {
                        this.Show("halls for " + Value + " s");
                    }
                    else
                    {
                        this.Salons[Index(Fields, 4)] = Decode(Fields["VALUE"]);
                    }

                    return "OK";
                case "READER":
                    this.ReaderEnabled = Fields["ENABLED"] == "TRUE";
                    return "OK";
                case "MESSAGE":
                    this.Show(Fields["ICON"] + ": " + Decode(Fields["TEXT"]) + " for " + Fields["DELAY"] + " s");
                    return "OK";
                case "RESET":
                    this.Reset();
                    return "OK";
            }

            return "ERROR";
        }

        private static int Index(Dictionary<string, string> Fields, int Count)
        {
            int Index = int.Parse(Fields["INDEX"]);

            if (Index < 1 || Index > Count) throw new ArgumentOutOfRangeException("INDEX");

            return Index - 1;
        }

        // Texts come as four hex digits per UTF-16 character.
        private static string Decode(string Hex)
        {
            var Text = new StringBuilder();

            for (int i = 0; i + 4 <= Hex.Length; i += 4)
            {
                Text.Append((char)Convert.ToInt32(Hex.Substring(i, 4), 16));
            }

            return Text.ToString();
        }

        private void Show(string Text)
        {
            this.Screen = Text;
            Console.WriteLine("screen: " + Text);
        }

        private void Write(string Line)
        {
            if (!this.Online) return;

            lock (this)
            {
                this.SerialPort.WriteLine(Line);
            }

            Console.WriteLine("-> " + Line);
        }
    }
}
