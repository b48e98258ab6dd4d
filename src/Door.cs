/*
 * Models one door of the device: its operation mode, a lock number, five master key cards and its
 * open or closed state. Refresh and Save run as chains of queued commands. Each step's reply
 * handler raises an internal event, and the handler wired to it in the constructor queues the next
 * step. Refresh reads the operation, the lock, then keys 1 to 5, and raises Refreshed. Save writes
 * them in the same order and raises Saved. The next command is queued only from a reply handler,
 * so a chain has at most one command waiting, and it goes no further without a reply.
 */
using System;

namespace PRL0HA216V1
{
    public class Door
    {
        #region " Variables "

        /// <summary>
        /// One-based door number. It is sent as INDEX and used to compute each key's master slot.
        /// </summary>
        public int Index;
        public int Lock;
        /// <summary>
        /// Sent as its upper-cased enum name, "OPEN" or "COMMAND", the same strings GetOperation
        /// maps replies back from.
        /// </summary>
        public DoorOperation Operation;
        /// <summary>
        /// Always five entries. An empty slot holds new Data.Card("0000000000").
        /// </summary>
        public Data.Card[] Keys;

        private bool isOpen;
        private SDK PGCV2;
        #endregion

        #region " Events "
        public event EventHandler1 DoorOpened;
        public event EventHandler1 DoorClosed;

        /// <summary>
        /// Step events of the Refresh and Save chains. The constructor subscribes each of these;
        /// only Refreshed and Saved are left for the SDK to handle.
        /// </summary>
        internal event EventHandler1 OperationUpdated;
        internal event EventHandler1 OperationReceived;
        internal event EventHandler1 LockUpdated;
        internal event EventHandler1 LockReceived;
        internal event EventHandler1 Key1Updated;
        internal event EventHandler1 Key1Received;
        internal event EventHandler1 Key2Updated;
        internal event EventHandler1 Key2Received;
        internal event EventHandler1 Key3Updated;
        internal event EventHandler1 Key3Received;
        internal event EventHandler1 Key4Updated;
        internal event EventHandler1 Key4Received;
        internal event EventHandler1 Key5Updated;
        internal event EventHandler1 Key5Received;

        internal event EventHandler1 Refreshed;
        internal event EventHandler1 Saved;
        #endregion

        #region " Properties "

        public bool IsOpen
        {
            get { return this.isOpen; }
        }
        #endregion

        #region " Constructors "

        public Door(int Index, SDK PGCV2)
        {
            this.PGCV2 = PGCV2;
            this.Index = Index;
            this.isOpen = false;
            this.Operation = DoorOperation.Command;
            // Defaults until a Refresh reads the device: command-driven operation and lock 1.
            this.Lock = 1;
            this.Keys = new Data.Card[5];
            this.Keys[0] = new Data.Card("0000000000");
            this.Keys[1] = new Data.Card("0000000000");
            this.Keys[2] = new Data.Card("0000000000");
            this.Keys[3] = new Data.Card("0000000000");
            this.Keys[4] = new Data.Card("0000000000");

            this.OperationReceived += Door_OperationReceived;
            this.LockReceived += Door_LockReceived;

            this.OperationUpdated += Door_OperationUpdated;
            this.LockUpdated += Door_LockUpdated;
            this.Key1Updated += Door_Key1Updated;
            this.Key1Received += Door_Key1Received;
            this.Key2Updated += Door_Key2Updated;
            this.Key2Received += Door_Key2Received;
            this.Key3Updated += Door_Key3Updated;
            this.Key3Received += Door_Key3Received;
            this.Key4Updated += Door_Key4Updated;
            this.Key4Received += Door_Key4Received;
            this.Key5Updated += Door_Key5Updated;
            this.Key5Received += Door_Key5Received;
        }

        ~Door()
        {
        }
        #endregion

        #region " Methods "

        /// <summary>
        /// Queues a one-off door action with no reply handler, so it starts no chain. The action's
        /// enum name is sent upper-cased, and Delay is sent as given.
        /// </summary>
        public void Open(DoorAction Action, uint Delay)
        {
            Command Command = new Command("CMD");
            Command.Add(new Data.Parameter("NAME", "DOOR"));
            Command.Add(new Data.Parameter("INDEX", this.Index));
            Command.Add(new Data.Parameter("ACTION", Action.ToString().ToUpper()));
            Command.Add(new Data.Parameter("DELAY", Delay));
            Command.TimeOut = 3000;
            this.PGCV2.Add(Command);
        }

        private void SetOperation()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "DOOR"));
            Command.Add(new Data.Parameter("INDEX", this.Index));
            Command.Add(new Data.Parameter("OPERATION", this.Operation.ToString().ToUpper()));
            Command.TimeOut = 3000;

            // Only an "OK" reply moves the Save chain on to the lock. Any other reply ends the
            // chain.
            Command.Received += ((Sender) =>
            {
                if (Command.Result == "OK" && OperationUpdated != null)
                {
                    OperationUpdated.Invoke(this.PGCV2);
                }
            });

            this.PGCV2.Add(Command);
        }

        private void GetOperation()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "DOOR"));
            Command.Add(new Data.Parameter("INDEX", this.Index));
            Command.Add(new Data.Parameter("OPERATION", "?"));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                // A null result stops the Refresh chain. An unknown non-null result leaves
                // Operation unchanged, but the chain still goes on.
                if (((Command)Sender).Result != null)
                {
                    if (((Command)Sender).Result == "OPEN")
                    {
                        Operation = DoorOperation.Open;
                    }
                    else if (((Command)Sender).Result == "COMMAND")
                    {
                        Operation = DoorOperation.Command;
                    }

                    if (OperationReceived != null)
                    {
                        OperationReceived.Invoke(this.PGCV2);
                    }
                }
            });

            this.PGCV2.Add(Command);
        }

        private void SetLock()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "DOOR"));
            Command.Add(new Data.Parameter("INDEX", this.Index));
            Command.Add(new Data.Parameter("LOCK", this.Lock));
            Command.TimeOut = 3000;

            // Unlike the other Set steps, any reply moves the Save chain on to key 1, including a
            // non-OK one.
            Command.Received += ((Sender) =>
            {
                if (LockUpdated != null)
                {
                    LockUpdated.Invoke(this.PGCV2);
                }
            });

            this.PGCV2.Add(Command);
        }

        private void GetLock()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "DOOR"));
            Command.Add(new Data.Parameter("INDEX", this.Index));
            Command.Add(new Data.Parameter("LOCK", "?"));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                // TryParse writes 0 into Lock when the result is null or not a number. A bad reply
                // therefore replaces the previous lock value with 0.
                int.TryParse(Command.Result, out this.Lock);

                if (LockReceived != null)
                {
                    LockReceived.Invoke(this.PGCV2);
                }
            });

            this.PGCV2.Add(Command);
        }

        private void SetKey(int Index)
        {
            // Key numbers outside 1 to 5 are ignored.
            if (Index < 1 || Index > 5) return;

            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "MASTER"));
            // Maps door and key to a global master slot, five slots per door. Door 2 key 3 gives
            // 2*5-5+3 = 8, so door 1 uses slots 1-5 and door 4 uses 16-20.
            Command.Add(new Data.Parameter("INDEX", this.Index * 5 - 5 + Index));
            Command.Add(new Data.Parameter("VALUE", this.Keys[Index - 1]));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                // Only an "OK" reply raises this key's Updated event and so continues the Save
                // chain.
                if (Command.Result == "OK")
                {
                    switch (Index)
                    {
                        case 1:
                            if (Key1Updated != null)
                            {
                                Key1Updated.Invoke(this.PGCV2);
                            }
                            break;
                        case 2:
                            if (Key2Updated != null)
                            {
                                Key2Updated.Invoke(this.PGCV2);
                            }
                            break;
                        case 3:
                            if (Key3Updated != null)
                            {
                                Key3Updated.Invoke(this.PGCV2);
                            }
                            break;
                        case 4:
                            if (Key4Updated != null)
                            {
                                Key4Updated.Invoke(this.PGCV2);
                            }
                            break;
                        case 5:
                            if (Key5Updated != null)
                            {
                                Key5Updated.Invoke(this.PGCV2);
                            }
                            break;
                    }
                }
            });

            this.PGCV2.Add(Command);
        }

        private void GetKey(int Index)
        {
            if (Index < 1 || Index > 5) return;

            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "MASTER"));
            Command.Add(new Data.Parameter("INDEX", this.Index * 5 - 5 + Index));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                // A "NONE" reply stores the same value the constructor fills empty slots with. Any
                // other result is taken as the card number.
                if (Command.Result == "NONE")
                {
                    this.Keys[Index - 1] = new Data.Card("0000000000");
                }
                else
                {
                    this.Keys[Index - 1] = new Data.Card(Command.Result);
                }

                switch (Index)
                {
                    case 1:
                        // Invoked without a null check, since the constructor always subscribes
                        // these five events.
                        this.Key1Received.Invoke(this.PGCV2);
                        break;
                    case 2:
                        this.Key2Received.Invoke(this.PGCV2);
                        break;
                    case 3:
                        this.Key3Received.Invoke(this.PGCV2);
                        break;
                    case 4:
                        this.Key4Received.Invoke(this.PGCV2);
                        break;
                    case 5:
                        this.Key5Received.Invoke(this.PGCV2);
                        break;
                }
            });

            this.PGCV2.Add(Command);
        }

        /// <summary>
        /// Raises the matching event before storing the new state, so handlers still read the
        /// previous IsOpen. It fires even when the state is unchanged; only GetStatus filters on a
        /// change.
        /// </summary>
        internal void SetStatus(bool IsOpen)
        {
            if (IsOpen && DoorOpened != null)
            {
                DoorOpened.Invoke(this);
            }
            else if (!IsOpen && DoorClosed != null)
            {
                DoorClosed.Invoke(this);
            }

            isOpen = IsOpen;
        }

        private void GetStatus()
        {
            Command Command = new Command("CMD");

            Command.Add(new Data.Parameter("NAME", "DOOR"));
            Command.Add(new Data.Parameter("INDEX", this.Index));
            Command.Add(new Data.Parameter("STATUS", "?"));
            Command.TimeOut = 3000;

            Command.Received += ((Sender) =>
            {
                // Only OPEN or CLOSE replies that differ from the stored state reach SetStatus.
                // Null and other results are ignored.
                if (((Command)Sender).Result != null)
                {
                    if (((Command)Sender).Result == "OPEN")
                    {
                        if (this.IsOpen == false)
                        {
                            this.SetStatus(true);
                        }

                    }
                    else if (((Command)Sender).Result == "CLOSE")
                    {
                        if (this.IsOpen == true)
                        {
                            this.SetStatus(false);
                        }
                    }
                }
            });

            this.PGCV2.Add(Command);
        }
        #endregion

        #region " Event Methods "
        /// <summary>
        /// Starts the read chain. Completion is reported later by Refreshed, not by this method
        /// returning.
        /// </summary>
        internal void Refresh()
        {
            GetOperation();
        }

        private void Door_OperationReceived(object Sender)
        {
            GetLock();
        }

        private void Door_LockReceived(object Sender)
        {
            GetKey(1);
        }

        private void Door_Key1Received(object Sender)
        {
            GetKey(2);
        }

        private void Door_Key2Received(object Sender)
        {
            GetKey(3);
        }

        private void Door_Key3Received(object Sender)
        {
            GetKey(4);
        }

        private void Door_Key4Received(object Sender)
        {
            GetKey(5);
        }

        /// <summary>
        /// End of the read chain. It is reported to the SDK with the SDK itself as sender.
        /// </summary>
        private void Door_Key5Received(object Sender)
        {
            if (Refreshed != null)
            {
                Refreshed(this.PGCV2);
            }
        }

        /// <summary>
        /// Starts the write chain from the current field values. Completion is reported later by
        /// Saved.
        /// </summary>
        internal void Save()
        {
            this.SetOperation();
        }

        internal void Door_OperationUpdated(object Sender)
        {
            this.SetLock();
        }

        private void Door_LockUpdated(object Sender)
        {
            this.SetKey(1);
        }

        internal void Door_Key1Updated(object Sender)
        {
            this.SetKey(2);
        }

        internal void Door_Key2Updated(object Sender)
        {
            this.SetKey(3);
        }

        internal void Door_Key3Updated(object Sender)
        {
            this.SetKey(4);
        }

        internal void Door_Key4Updated(object Sender)
        {
            this.SetKey(5);
        }

        internal void Door_Key5Updated(object Sender)
        {
            if (Saved != null)
            {
                Saved(this.PGCV2);
            }
        }
        #endregion
    }
}
