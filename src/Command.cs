using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace PRL0HA216V1
{
    /// <summary>
    /// One line of the serial protocol: the command's name, then ";KEY=VALUE" for each parameter
    /// in the order added, such as "CMD;NAME=DOOR;INDEX=1;ACTION=OPEN;DELAY=5;ID=7". The device
    /// answers with the same ID and the result in VALUE: "CMD;ID=7;VALUE=OK".
    /// </summary>
    public class Command
    {
        #region " Variables "

        private string Name;
        private List<Data.Parameter> Parameters;
        private string result;
        private bool Answered;
        public int TimeOut;
        #endregion

        #region " Events "
        public event EventHandler1 Executed;
        public event EventHandler1 Received;
        public event EventHandler1 TimeOuted;
        #endregion

        #region " Properties "

        /// <summary>
        /// Setting it raises Received, also when the reply had no VALUE.
        /// </summary>
        public string Result
        {
            get { return this.result; }
            set
            {
                // Waits for Execute to finish, so a fast reply is never seen before Executed.
                lock (this)
                {
                    this.result = value;
                    this.Answered = true;
                }

                if (this.Received != null)
                {
                    this.Received(this);
                }
            }
        }
        #endregion

        #region " Constructors "

        public Command(string Name)
        {
            this.Name = Name;
            this.Parameters = new List<Data.Parameter>();
        }
        #endregion

        #region " Methods "

        public void Add(Data.Parameter Parameter)
        {
            this.Parameters.Add(Parameter);
        }

        /// <summary>
        /// The value of the first parameter with this key, or null when there is none.
        /// </summary>
        public string GetValue(string Key)
        {
            var Parameter = this.Parameters.Find((P) => P.Key == Key);
            return Parameter == null ? null : Parameter.Value.ToString();
        }

        /// <summary>
        /// Writes the line and returns null, or the exception when the write throws; then nothing
        /// is raised. TimeOuted is raised once when TimeOut ms pass with no Result.
        /// </summary>
        public Exception Execute(SerialPort SerialPort)
        {
            lock (this)
            {
                try
                {
                    SerialPort.WriteLine(this.ToString());
                }
                catch (Exception e)
                {
                    return e;
                }

                if (this.Executed != null)
                {
                    this.Executed(this);
                }

                var Clock = new Threading.Timer(this.TimeOut, 1, 1);

                Clock.Tick += ((Sender) =>
                {
                    if (!this.Answered && this.TimeOuted != null)
                    {
                        this.TimeOuted(this);
                    }
                });

                Clock.Enabled = true;
                return null;
            }
        }

        /// <summary>
        /// Gives null for a blank line or a field without '='; a field is split at its first '='.
        /// </summary>
        public static Command Parse(string Line)
        {
            Line = Line.TrimEnd('\r');

            if (Line.Trim().Length == 0) return null;

            var Fields = Line.Split(';');
            var Command = new Command(Fields[0]);

            for (int i = 1; i < Fields.Length; i++)
            {
                int Separator = Fields[i].IndexOf('=');

                if (Separator < 0) return null;

                Command.Add(new Data.Parameter(Fields[i].Substring(0, Separator), Fields[i].Substring(Separator + 1)));
            }

            return Command;
        }

        public override string ToString()
        {
            string Line = this.Name;

            foreach (var Parameter in this.Parameters)
            {
                Line += ";" + Parameter.Key + "=" + Parameter.Value;
            }

            return Line;
        }
        #endregion
    }
}
