/*
 * Reads and writes objects in the LiteDB file PriviRel.db under FilePaths.DBDirectory. Each call
 * opens the database, does one operation and disposes it. A single lock makes calls from different
 * threads take turns.
 */
using LiteDB;
using PriviRel.Core.Constants;
using System.IO;

namespace PriviRel.Core.Helper.NortaRix
{
    /// <summary>
    /// Collections kept in one LiteDB file in the DB folder.
    /// </summary>
    public static class DBHelper
    {
        private static readonly object lockObject = new object();

        private static LiteDatabase Open()
        {
            return new LiteDatabase(Path.Combine(FilePaths.DBDirectory, "PriviRel.db"));
        }

        public static T Get<T>(string collection, BsonExpression query)
        {
            lock (lockObject)
            {
                using (var db = Open())
                {
                    // FindOne gives default(T), which is null for classes, when nothing matches
                    // the query.
                    return db.GetCollection<T>(collection).FindOne(query);
                }
            }
        }

        public static void SaveOrUpdate<T>(string collection, T item)
        {
            lock (lockObject)
            {
                using (var db = Open())
                {
                    db.GetCollection<T>(collection).Upsert(item);
                }
            }
        }
    }
}
