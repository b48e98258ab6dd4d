/*
 * Drives the device over a serial port with a line-based command protocol. Add stamps each command
 * with a rising ID and queues it. Timer1 sends the head of the queue only when no earlier command
 * is still awaiting its reply, and moves it to the executed list. SerialPort_DataReceived parses
 * each incoming line: ID "000" marks an unsolicited door, card or salon message, and any other ID
 * completes the matching executed command. Timer2 reopens the port and sends a SERIAL heartbeat,
 * counting failures to raise PortConnected and PortDisconnected and refreshing the clock on each
 * answer.
 */
using PRL0HA216V1.Threading;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace PRL0HA216V1
{
    public class SDK
    {
        #region " Variables "
        /// <summary>
        /// True from a command's Executed event until its reply or timeout. While it is set Timer1
        /// sends nothing, so one command is in flight at a time.
        /// </summary>
        private bool Wait = false;
        /// <summary>
        /// Consecutive heartbeat failures, counting both timeouts and null results. It is reset on
        /// a valid answer or after a forced disconnect.
        /// </summary>
        private int Count = 0;
        #endregion

        #region " Events "
        public event EventHandler2 DataReceived;
        public event EventHandler2 DataSent;
        public event EventHandler1 PortConnected;
        public event EventHandler1 PortDisconnected;
        public event EventHandler1 MessageShown;
        public event EventHandler1 SalonShown;

        public event EventHandler1 SalonChanged;
        public event EventHandler1 SalonSelected;

        public event EventHandler1 Refreshed;
        public event EventHandler1 Saved;
        #endregion

        #region " Properties "

        private string Port { get; set; }
        public bool Connected { get; set; }
        /// <summary>
        /// Last ID handed out, so the first command gets 1.
        /// </summary>
        private uint IdentitySeed { get; set; }
        public Door[] Doors { get; set; }
        public Salon[] Salons { get; set; }
        private Salon selectedSalon { get; set; }
        public Reader Reader { get; set; }
        public DateTime DateTime { get; set; }
        private List<Command> WaitingCommands { get; set; }
        private List<Command> ExecutedCommands { get; set; }
        private SerialPort SerialPort { get; set; }
        private Timer Timer1 { get; set; }
        private Timer Timer2 { get; set; }
        private uint ReadCardTime { get; set; }
        /// <summary>
        /// Card numbers accepted by the Reader. Load sets it, and it becomes null when the source
        /// file is empty or unreadable.
        /// </summary>
        public List<string> Cards { get; set; }
        private string CardSourceFile { get; set; }

        public Salon SelectedSalon
        {
            get { return selectedSalon; }
        }
        #endregion

        #region " Constructors "

        public SDK(string Port, byte ReadCardTime, string CardSourceFile)
        {
            this.Port = Port;
            this.IdentitySeed = 0;
            this.CardSourceFile = CardSourceFile;
            this.Cards = new List<string>();
            this.WaitingCommands = new List<Command>();
            this.ExecutedCommands = new List<Command>();
            this.Salons = new Salon[4];
            this.Salons[0] = new Salon(1, "سالن 1", this);
            this.Salons[1] = new Salon(2, "سالن 2", this);
            this.Salons[2] = new Salon(3, "سالن 3", this);
            this.Salons[3] = new Salon(4, "سالن 4", this);
            this.Salons[0].Saved += PGCV2_Salon1Saved;
            this.Salons[1].Saved += PGCV2_Salon2Saved;
            this.Salons[2].Saved += PGCV2_Salon3Saved;
            this.Salons[3].Saved += PGCV2_Salon4Saved;
            this.Doors = new Door[4];
            this.Doors[0] = new Door(1, this);
            this.Doors[1] = new Door(2, this);
            this.Doors[2] = new Door(3, this);
            this.Doors[3] = new Door(4, this);
            this.Doors[0].Refreshed += PGCV2_Door1Refreshed;
            this.Doors[0].Saved += PGCV2_Door1Saved;
            this.Doors[1].Refreshed += PGCV2_Door2Refreshed;
            this.Doors[1].Saved += PGCV2_Door2Saved;
            this.Doors[2].Refreshed += PGCV2_Door3Refreshed;
            this.Doors[2].Saved += PGCV2_Door3Saved;
            this.Doors[3].Refreshed += PGCV2_Door4Refreshed;
            this.Doors[3].Saved += PGCV2_Door4Saved;
            this.DateTime = new DateTime(this);
            this.Reader = new Reader(this, ReadCardTime);
        }
        #endregion

        #region " Methods "

        public Exception Connect()
        {
            try
            {
                // The port object is built once and reused, so the DataReceived handler is
                // attached only once across reconnects.
                if (this.SerialPort == null)
                {
                    this.SerialPort = new SerialPort(this.Port);
                    this.SerialPort.DataReceived += this.SerialPort_DataReceived;
                    this.SerialPort.ReadTimeout = 1000;
                    this.SerialPort.WriteTimeout = 1000;
                }

                // Timer2 calls this on every tick. When the port is already open, Open throws, and
                // the exception is only returned.
                this.SerialPort.Open();
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        public Exception Disconnect()
        {
            try
            {
                // If no port has been created yet, the NullReferenceException is caught and
                // returned.
                this.SerialPort.Close();
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        public void Start()
        {
            // Both timers are created together and only when neither exists, so repeated Start
            // calls do nothing.
            if (this.Timer1 == null && this.Timer2 == null)
            {
                this.Timer1 = new Timer(1, 5, 0);
                this.Timer1.Tick += this.Timer1_Tick;
                this.Timer1.Enabled = true;
                this.Timer2 = new Timer(1000, 2000, 0);
                this.Timer2.Finished += this.Timer2_Finished;
                this.Timer2.Tick += this.Timer2_Tick;
                this.Timer2.Enabled = true;
            }
        }

        public void Stop()
        {
            if (this.Timer1 != null && this.Timer2 != null)
            {
                this.Timer1.Enabled = false;
                this.Timer2.Enabled = false;
                this.Timer1 = null;
                this.Timer2 = null;
            }
        }

        public void Add(Command Command)
        {
            // The lock keeps ID assignment and queue insertion together and guards the lists that
            // Timer1 and the receive handler also change. IDs are unpadded decimal, so no command
            // ever gets the reserved "000".
            lock (this)
            {
                IdentitySeed++;
                Command.Add(new Data.Parameter("ID", IdentitySeed.ToString()));
                this.WaitingCommands.Add(Command);
            }
        }

        public void Reset()
        {
            Command Command = new Command("CMD");
            Command.Add(new Data.Parameter("NAME", "RESET"));
            Command.TimeOut = 3000;
            this.Add(Command);
        }

        public void ShowMessage(string Text, uint Delay, MessageBoxIcon Icon)
        {
            Command Command = new Command("CMD");
            Command.Add(new Data.Parameter("NAME", "MESSAGE"));
            Command.Add(new Data.Parameter("TEXT", Font.TextGenerator.ConvertToString(Text)));
            Command.Add(new Data.Parameter("ICON", Icon.ToString().ToUpper()));
            Command.Add(new Data.Parameter("DELAY", Delay));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                if (Command.Result == "OK" && this.MessageShown != null)
                {
                    MessageShown(this);
                }
            });

            this.Add(Command);
        }

        public void ShowSalon(int Delay)
        {
            Command Command = new Command("CMD");
            Command.Add(new Data.Parameter("NAME", "SALON"));
            Command.Add(new Data.Parameter("DELAY", Delay));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                if (Command.Result == "OK" && this.SalonShown != null)
                {
                    this.SalonShown(this);
                }
            });

            this.Add(Command);
        }
        #endregion

        #region " Event Methods "
        /// <summary>
        /// Reads the four doors in turn, each one starting when the previous door raises Refreshed.
        /// Salons are not read back.
        /// </summary>
        public void Refresh()
        {
            this.Doors[0].Refresh();
        }

        private void PGCV2_Door1Refreshed(object Sender)
        {
            this.Doors[1].Refresh();
        }

        private void PGCV2_Door2Refreshed(object Sender)
        {
            this.Doors[2].Refresh();
        }

        private void PGCV2_Door3Refreshed(object Sender)
        {
            this.Doors[3].Refresh();
        }

        private void PGCV2_Door4Refreshed(object Sender)
        {
            if (Refreshed != null)
            {
                Refreshed(this);
            }
        }

        /// <summary>
        /// Writes doors 1-4 and then salons 1-4, each started by the previous one's Saved. The
        /// SDK's own Saved fires only after salon 4.
        /// </summary>
        public void Save()
        {
            this.Doors[0].Save();
        }

        private void PGCV2_Door1Saved(object Sender)
        {
            this.Doors[1].Save();
        }

        private void PGCV2_Door2Saved(object Sender)
        {
            this.Doors[2].Save();
        }

        private void PGCV2_Door3Saved(object Sender)
        {
            this.Doors[3].Save();
        }

        private void PGCV2_Door4Saved(object Sender)
        {
            this.Salons[0].Save();
        }

        private void PGCV2_Salon1Saved(object Sender)
        {
            this.Salons[1].Save();
        }

        private void PGCV2_Salon2Saved(object Sender)
        {
            this.Salons[2].Save();
        }

        private void PGCV2_Salon3Saved(object Sender)
        {
            this.Salons[3].Save();
        }

        private void PGCV2_Salon4Saved(object Sender)
        {
            if (Saved != null)
            {
                Saved(this);
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // ReadLine waits for a full line up to the 1000 ms read timeout. A timeout, or any
                // later error, is swallowed by the outer catch and that line is dropped.
                var Line = this.SerialPort.ReadLine();

                if (this.DataReceived != null)
                {
                    // The raw line is reported before parsing, so listeners also see lines that
                    // fail to parse.
                    this.DataReceived(this, Line);
                }

                var Receive = Command.Parse(Line);

                if (Receive != null && Receive.GetValue("ID") == "000")
                {
                    switch (Receive.GetValue("NAME"))
                    {
                        case "DOOR":
                            int Index1 = 0;

                            // Door and salon indexes arrive one-based. Values outside 1-4 or not
                            // numeric are ignored.
                            if (int.TryParse(Receive.GetValue("INDEX"), out Index1) && Index1 >= 1 && Index1 <= 4)
                            {
                                this.Doors[Index1 - 1].SetStatus(Receive.GetValue("STATUS") == "OPEN");
                            }

                            break;
                        case "CARD":

                            this.Reader.SetCard(new Data.Card(Receive.GetValue("VALUE")));
                            break;
                        case "SALON":
                            int Index2 = 0;

                            if (int.TryParse(Receive.GetValue("INDEX"), out Index2) && Index2 >= 1 && Index2 <= 4)
                            {
                                // SalonChanged fires only when the selection moves to another
                                // salon. SalonSelected fires for every valid message, even a
                                // repeat.
                                if (!this.Salons[Index2 - 1].Equals(this.selectedSalon))
                                {
                                    this.selectedSalon = this.Salons[Index2 - 1];

                                    if (this.SalonChanged != null)
                                    {
                                        this.SalonChanged(this);
                                    }
                                }

                                if (this.SalonSelected != null)
                                {
                                    this.SalonSelected(this);
                                }
                            }

                            break;
                    }
                }
                else
                {
                    // A reply resolves the first executed command with the same ID and removes it;
                    // a reply with an unknown ID is ignored. The list is read from a copy, as
                    // the send timer adds to it on its own thread.
                    Command[] Executed;

                    lock (this)
                    {
                        Executed = this.ExecutedCommands.ToArray();
                    }

                    for (int i = 0; Receive != null && i < Executed.Length; i++)
                    {
                        if (Executed[i].GetValue("ID") == Receive.GetValue("ID"))
                        {
                            Executed[i].Result = Receive.GetValue("VALUE");

                            lock (this)
                            {
                                this.ExecutedCommands.Remove(Executed[i]);
                            }

                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void Timer1_Tick(object Sender)
        {
            if (this.WaitingCommands.Count > 0 && Wait == false)
            {
                // The handlers added here keep Wait in step with this command's life, so later
                // ticks hold back until it is answered or timed out.
                var Command = this.WaitingCommands[0];

                Command.Executed += ((S) =>
                {
                    Wait = true;
                });

                Command.Received += ((S) =>
                {
                    Wait = false;
                });

                Command.TimeOuted += ((S) =>
                {
                    Wait = false;
                });

                lock (this)
                {
                    // Moved to the executed list before sending, so a fast reply can find it by
                    // ID.
                    this.ExecutedCommands.Add(Command);
                    this.WaitingCommands.Remove(Command);
                }

                // DataSent is raised only when Execute returns null.
                if (Command.Execute(this.SerialPort) == null && this.DataSent != null)
                {
                    this.DataSent(this, Command.ToString());
                }
            }
        }

        private void Timer2_Tick(object Sender)
        {
            // Reopens the port if it was closed, for example after a forced disconnect. The
            // returned exception is ignored.
            this.Connect();
            var Command = new Command("CMD");
            Command.Add(new Data.Parameter("NAME", "SERIAL"));
            Command.TimeOut = 2000;
            this.Add(Command);

            Command.TimeOuted += ((Sender1) =>
            {
                Count++;

                // Three failures in a row, such as three timeouts, close the port and clear the
                // stored clock so it is resent in full later. PortDisconnected is raised only if
                // the SDK counted as connected.
                if (Count >= 3)
                {
                    this.Disconnect();
                    this.DateTime.Clean();
                    Count = 0;

                    if (this.Connected)
                    {
                        this.Connected = false;

                        if (this.PortDisconnected != null)
                        {
                            this.PortDisconnected(this);
                        }
                    }
                }
            });

            Command.Received += ((Sender1) =>
            {
                if (Command.Result != null)
                {
                    // On the first answer after being disconnected, PortConnected fires, and a
                    // one-off timer then enables the reader.
                    if (!this.Connected)
                    {
                        if (this.PortConnected != null)
                        {
                            this.PortConnected(this);
                        }

                        var Timer = new Timer(1000, 1, 1);

                        Timer.Tick += ((Sender2) =>
                        {
                            this.Reader.Enabled = true;
                            this.Reader.SetEnabled();
                        });

                        Timer.Enabled = true;
                    }

                    this.Connected = true;
                    // Every answered heartbeat resends the time or date if either has changed.
                    this.DateTime.Refresh();
                    Count = 0;
                }
                else
                {
                    // A null result counts as a failure, but the limit of three is checked only in
                    // the timeout handler. The disconnect therefore waits for the next timeout.
                    Count++;
                }
            });
        }

        private void Timer2_Finished(object Sender)
        {
            // The port is closed when Timer2 raises Finished.
            this.Disconnect();
        }

        public void Load()
        {
            // Replaces the card list. GetList returns null for an empty or unreadable file, and
            // Reader.SetCard checks for that null.
            this.Cards = Card.GetList(this.CardSourceFile);
        }
        #endregion
    }
}
