/*
 * Reads optional -server and -database switches from the command line, then asks
 * LPADatabaseFactory to open or create that SQL Server database. It prints whether the database
 * was created, already existed or could not be made. The defaults are the local SQLExpress
 * instance and the database LPA.
 */
using System;

using Lorrator.Library.Database;
using ALRITRA.Library.Database;

namespace Lorrator.LPADBCreate
{
    class Program
    {
        static void Main(string[] args)
        {
            string server = @".\SQLExpress";
            string dbname = "LPA";

            // Holds a recognised switch name until the next argument arrives as its value, then is
            // cleared. Unknown switches and stray values are ignored, and a trailing switch with
            // no value leaves the default in place.
            string command = string.Empty;
            foreach (string arg in args)
            {
                if (command != string.Empty)
                {
                    switch (command)
                    {
                        case "server":
                            server = arg;
                            break;
                        case "database":
                            dbname = arg;
                            break;
                    }
                    command = string.Empty;
                }
                else
                {
                    if (arg.StartsWith("-"))
                    {
                        string find = arg.Substring(1);

                        switch (find)
                        {
                            case "server":
                            case "database":
                                command = find;
                                break;
                        }
                    }
                }
            }

            // These checks can only fire for an explicitly empty value such as -server "". They
            // only print, and the open-or-create attempt still runs.
            if(string.IsNullOrEmpty(server))
                Console.WriteLine("Please use -server <server> to specify SQL server");

            if (string.IsNullOrEmpty(dbname))
                Console.WriteLine("Please use -database <database> to specify SQL database");
            try
            {
                bool? create;
                // A null return means failure. A create value of false means the database already
                // existed. True, or a null create value, is reported as success.
                if (LPADatabaseFactory.OpenOrCreateDatabase(new ServerDatabaseName(server, dbname) { DatabaseType = ServerDatabaseName.DatabaseSupplier.SqlServer }, 5, true, out create) == null)
                    Console.WriteLine("There was a problem creating database {0} on SQL Server {1}.", dbname, server);
                else if (create == false)
                    Console.WriteLine("Database {0} on SQL Server {1} already exists.", dbname, server);
                else
                    Console.WriteLine("Database {0} on SQL Server {1} successfully created.", dbname, server);
            }
            catch (LPADatabaseVersionException ex)
            {
                // Version errors report their Info, while any other exception reports its Message.
                Console.WriteLine("Error: {2} for database {0} on SQL Server {1}.", dbname, server, ex.Info);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Failed to create database {0} on SQL Server {1}.", dbname, server);
                Console.WriteLine(ex.Message);
            }
        }
    }
}
