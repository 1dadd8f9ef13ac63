/*
 * Stores tenant profiles in a local SQLite file and reads them back. Every operation opens its own
 * connection through ConfirmDB. Writes create the QTProfileData table first if TableExists finds
 * none, while reads return 0 or null instead of creating it. InsertData replaces any row with the
 * same TenantID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using SQLite;
using System.IO;
using System.Security;
using Xamarin.Forms;

namespace Dorveren.IPM.QuickTask.DataAccess
{
    /// <summary>
    /// Each platform supplies the database folder through this interface, resolved by
    /// Xamarin.Forms' DependencyService.
    /// </summary>
    public interface iPathInterface { string GetPath(); }

    public static class DataAccess
    {
        public static void DropTable<T>()
        {
            ConfirmDB().DropTable<T>();
        }

        /// <summary>
        /// Each call opens a new connection to IPM_QT.db3 in the platform folder, so each operation
        /// below works on its own connection.
        /// </summary>
        public static SQLiteConnection ConfirmDB()
        {
            var dbPath = Path.Combine(DependencyService.Get<iPathInterface>().GetPath(), "IPM_QT.db3");

            var database = new SQLiteConnection(dbPath);
            return database;
        }


        #region Table Creation and Deletion

        public static void CreateTbl<T>(SQLiteConnection cn)
        {
            if (!TableExists<T>(cn))
            {
                cn.CreateTable<T>();
            }
        }

        public static Boolean TableExists<T>(SQLiteConnection cn)
        {
            // The lookup matches the class name, so it relies on the [Table] name staying equal to
            // the class name.
            SQLiteCommand cmd = cn.CreateCommand("SELECT name from sqlite_master where type = 'table' and name=?", typeof(T).Name);
            string iTableExists = cmd.ExecuteScalar<string>();
            if (iTableExists != null)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Actual Sqlite functionalities

        public static void InsertData(QTProfileData objQTProfileData)
        {
            SQLiteConnection cnn = ConfirmDB();

            CreateTbl<QTProfileData>(cnn);

            try
            {
                // Get throws when no row has this key; the catch absorbs that, so a new tenant
                // still reaches the insert below.
                QTProfileData Obj = cnn.Get<QTProfileData>(objQTProfileData.TenantID);
                if (Obj != null)
                {
                    cnn.Delete(Obj);
                }

            }
            catch (Exception)
            {

            }

            cnn.Insert(objQTProfileData);
            
        }

        public static int CountOfRecords()
        {
            SQLiteConnection cnn = ConfirmDB();
            if (TableExists<QTProfileData>(cnn))
            {
                return cnn.Table<QTProfileData>().Count();
            }
            else
            {
                return 0;
            }
        }

        public static void DeleteData(string tenantid)
        {
            try
            {
                SQLiteConnection cnn = ConfirmDB();

                // Creating the table first keeps Get from failing on a missing table; any other
                // error, such as no matching row, is swallowed, so deleting an absent tenant does
                // nothing.
                CreateTbl<QTProfileData>(cnn);

                QTProfileData Obj = cnn.Get<QTProfileData>(tenantid);
                if (Obj != null)
                {
                    cnn.Delete(Obj);
                }

            }
            catch (Exception)
            {

            }
        }

        public static List<QTProfileData> GetAll()
        {
            SQLiteConnection cnn = ConfirmDB();
            if (TableExists<QTProfileData>(cnn))
            {
                return (from i in cnn.Table<QTProfileData>() select i).ToList();
            }
            else
            {
                // Null here means no table, unlike the empty list returned when the table exists
                // without rows.
                return null;
            }
        }

        public static QTProfileData Get(string tenantid="")
        {
            SQLiteConnection cnn = ConfirmDB();
            if (TableExists<QTProfileData>(cnn))
            {
                // An empty string picks the first profile; a non-empty id matching no row makes
                // Get throw, uncaught here.
                if (tenantid != "")
                {
                    return cnn.Get<QTProfileData>(tenantid);
                }
                else
                {
                    // The first profile in TenantID order is returned, or null when the table
                    // exists but is empty.
                    return (from i in cnn.Table<QTProfileData>() orderby i.TenantID select i).ElementAtOrDefault(0);

                }
            }
            else
            {
                return null;
            }
        }

        #endregion 

    }

}
