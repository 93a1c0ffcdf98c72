/*
 * Keeps a local SQLite table of lowercased text entries with a usage count, for suggesting values
 * that were entered before. AuRep opens the database lazily on first access through a path service
 * and keeps it for the life of the instance. AddUpdateTextRecord records an entry, and
 * GetMostUsedTextList returns only the entries seen at least twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using SQLite;
using welmeVo.Utils.Services;

namespace welmeVo.Utils.LocalDatabase
{
    #region modelfor storing and retrieveing auto fill values

    public class AUDataBase
    {
        /// <summary>
        /// Creating the table is waited on synchronously, so the table exists before any query is
        /// built on the connection.
        /// </summary>
        public AUDataBase(string dbPath)
        {
            connection = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
            connection.CreateTableAsync<DbAuModel>().Wait();
            Connection = connection;
           
        }


        SQLiteAsyncConnection connection;
        public SQLiteAsyncConnection Connection { get; set; }

        public AsyncTableQuery<DbAuModel> Query()
        {
            return connection.Table<DbAuModel>();
        }
    }

    [Table("AutoCompleteValues")]
    public class DbAuModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Text { get; set; }

        public int UsedCount { get; set; }

    }

    public class AuRep
    {
        /// <summary>
        /// Get local database
        /// </summary>
        AUDataBase _localDb;
        /// <summary>
        /// The path service is resolved only on first use; later reads return the same AUDataBase
        /// and its connection.
        /// </summary>
        public AUDataBase LocalDb
        {
            get
            {
                if (_localDb == null)
                {
                    var dbpath = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISqliteFilePathService>();
                    var filePath = dbpath.GetFilePath("auDb.db3");
                    _localDb = new AUDataBase(dbpath.GetFilePath("auDb.db3"));
                }
                return _localDb;
            }
        }



        /// <summary>
        /// this will get the most used added strings from database.
        /// </summary>
        public async Task <List<string>> GetMostUsedTextList()
        {
           

            // Through AddUpdateTextRecord a count never rises above 2, so this filter returns
            // exactly the texts recorded two or more times, in the table's own row order.
            var lsts = await LocalDb.Query().Where(t => t.UsedCount > 1).ToListAsync();
            return ( lsts.Select(t =>
            {
                return t.Text;

            })).ToList();
        }

        /// <summary>
        /// check if the text already exists and update the usedcount to increment else add new record with count as 1
        /// </summary>
        public async Task AddUpdateTextRecord(string text)
        {
            // Lowercasing before the lookup makes matching case-insensitive, so "Walk" and "walk"
            // share one row. The count only moves from 1 to 2; a third call finds 2 and writes
            // nothing.
            text = text.ToLower();
            var itemDetails = await LocalDb.Query().Where(t => t.Text == text).FirstOrDefaultAsync();
            if (itemDetails != null)
            {
                if (itemDetails.UsedCount <= 1)
                {
                    itemDetails.UsedCount = itemDetails.UsedCount + 1;
                    await LocalDb.Connection.UpdateAsync(itemDetails);
                }
            }
            else
            {
                DbAuModel item = new DbAuModel();
                item.Text = text.ToLower();
                item.UsedCount = 1;
                await LocalDb.Connection.InsertAsync(item);
            }
        }
    }
    #endregion
}
