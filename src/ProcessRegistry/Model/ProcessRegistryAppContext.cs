/*
 * Holds static settings shared by the whole running process: its id, type and registration, the
 * related id stamped on log rows, the connection string and the machine name. ProcessLogTarget
 * reads ProcessId, CurrentMachine and CurrentLogRelatedId on every write, and a ProcessId left at
 * 0 makes it drop events that carry no ProcessId property.
 */
using System;
using System.Configuration;
using System.Net;

namespace Welnevel.ProcessRegistry.Model
{
    public static class ProcessRegistryAppContext
    {

        public static readonly string AppSettingsKey_ProcessTypeName = "ProcessTypeName";



        private static string _connectionString = null;
        public static int ProcessId { get; set; }
        public static int ProcessTypeId { get; set; }
        public static int? CurrentLogRelatedId { get; set; }

        public static string ProcessTypeName
        {
            get
            {
                // A blank cached name is re-read from app settings on each get, so setting a
                // whitespace value does not stick.
                if (String.IsNullOrWhiteSpace(_processTypeName))
                    _processTypeName = ConfigurationManager.AppSettings[AppSettingsKey_ProcessTypeName];

                return _processTypeName;
            }
            set { _processTypeName = value; }
        }
        private static string _processTypeName = null;



        public static int? ProcessRegistrationdId { get; set; }

        public static string ConnectionString
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_connectionString))
                {
                    // Falls back to the DeafultConnection setting when ProcessRegistryConnection
                    // is absent.
                    _connectionString = ConfigurationManager.AppSettings["ProcessRegistryConnection"] ??
                                        ConfigurationManager.AppSettings["DeafultConnection"];
                }

                return _connectionString;
            }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Upper-cased host name, computed anew on every read.
        /// </summary>
        public static string CurrentMachine { get { return Dns.GetHostName().ToUpper(); } }
    }//ProcessRegistryAppContext
}//ns
