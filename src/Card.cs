/*
 * Keeps card numbers in a Cards table of an OLE DB database file, with each number Base64-encoded
 * in the Id column. Copy either copies the source file whole, when the destination does not exist
 * yet, or reads the source through GetList and inserts each card into the destination one
 * statement at a time. Both database helpers open a new connection for each call and close it in
 * finally. They report failure as null or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace PRL0HA216V1
{
    public class Card
    {
        /// <summary>
        /// Returns true on every path. The result of ExecuteNoneQuery is not passed on, so true
        /// comes back even when the destination cannot be opened.
        /// </summary>
        public static bool Copy(string Destination, string Source)
        {
            // The whole file is copied only when the destination is missing and the source exists.
            // In every other case the rows are merged into the destination.
            if (!System.IO.File.Exists(Destination))
            {
                if (System.IO.File.Exists(Source))
                {
                    System.IO.File.Copy(Source, Destination);
                    return true;
                }
            }

            // GetList returns null, not an empty list, for an empty or unreadable source. The null
            // check in the loop turns that into zero inserts.
            List<string> Sources = Card.GetList(Source);
            List<string> Commands = new List<string>();

            for (int i = 0; Sources != null && i < Sources.Count; i++)
            {
                // Base64 text holds only letters, digits, '+', '/' and '=', so the encoded value
                // cannot close the quoted SQL literal. For example, "AB" is stored as 'QUI='.
                Commands.Add("INSERT INTO Cards VALUES ('" + Base64Encode(Sources[i]) + "')");
            }

            ExecuteNoneQuery(Destination, Commands);
            return true;
        }

        public static bool Copy(string Destination, List<string> Cards)
        {
            List<string> Commands = new List<string>();

            for (int i = 0; Cards != null && i < Cards.Count; i++)
            {
                Commands.Add("INSERT INTO Cards VALUES ('" + Base64Encode(Cards[i]) + "')");
            }

            ExecuteNoneQuery(Destination, Commands);
            return true;
        }

        public static List<string> GetList(string FileName)
        {
            // ExecuteQuery returns null on any failure, such as a missing file or table. Errors
            // and an empty table therefore both end in the null return below.
            DataTable Table = ExecuteQuery(FileName, "SELECT * FROM Cards");

            if (Table != null && Table.Rows.Count > 0)
            {
                List<string> List = new List<string>();

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    // A row whose Id is not valid Base64 becomes an empty string and does not fail
                    // the whole list.
                    List.Add(Base64Decode(Table.Rows[i].Field<string>("Id")));
                }

                return List;
            }

            return null;
        }

        private static string GetConnection(string FileName) => "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + FileName + ";User ID=Admin;Jet OLEDB:Database Password=<database-password>";

        private static DataTable ExecuteQuery(string FileName, string CommandText)
        {
            using (OleDbConnection Connection = new OleDbConnection(GetConnection(FileName)))
            {
                try
                {
                    DataTable Table = null;
                    Connection.Open();

                    using (OleDbCommand Command = new OleDbCommand(CommandText, Connection))
                    {
                        Table = new DataTable();
                        Command.CommandType = CommandType.Text;
                        OleDbDataAdapter Adapter = new OleDbDataAdapter(Command);
                        Adapter.Fill(Table);
                    }

                    return Table;
                }
                catch
                {
                    return null;
                }
                finally
                {
                    if (Connection != null && Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                        Connection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the statements in order on one connection. A failing statement, such as a duplicate
        /// insert, only writes its message to the console, and the loop goes on. Only a failure
        /// outside a statement, such as opening the file, returns false.
        /// </summary>
        private static bool ExecuteNoneQuery(string FileName, List<string> Commands)
        {
            using (OleDbConnection Connection = new OleDbConnection(GetConnection(FileName)))
            {
                try
                {
                    Connection.Open();

                    for (int i = 0; i < Commands.Count; i++)
                    {
                        using (OleDbCommand Command = new OleDbCommand(Commands[i], Connection))
                        {
                            Command.CommandType = CommandType.Text;
                            Command.CommandText = Commands[i];

                            try
                            {
                                Command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                System.Console.Write(ex.Message);
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (Connection != null && Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                        Connection.Dispose();
                    }
                }
            }

            return true;
        }

        private static string Base64Encode(string Data)
        {
            try
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Data);
                return Convert.ToBase64String(bytes);
            }
            catch
            {
                return "";
            }
        }

        private static string Base64Decode(string Data)
        {
            try
            {
                // The decoder counts the characters first so the char buffer is sized exactly.
                // Invalid Base64 throws in FromBase64String, and the catch below returns an empty
                // string.
                var Decoder = new System.Text.UTF8Encoding().GetDecoder();
                byte[] Binary = Convert.FromBase64String(Data);
                int Size = Decoder.GetCharCount(Binary, 0, Binary.Length);
                char[] Char = new char[Size];
                Decoder.GetChars(Binary, 0, Binary.Length, Char, 0);
                return new string(Char);
            }
            catch
            {
                return "";
            }
        }
    }
}
