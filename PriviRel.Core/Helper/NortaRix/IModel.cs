/*
 * LiteDB document contract; BsonId(true) asks LiteDB to generate the ObjectId on insert.
 */
using LiteDB;

namespace PriviRel.Core.Helper.NortaRix
{
    public interface IModel
    {
        [BsonId(true)]
        ObjectId Id { get; set; }
    }
}
