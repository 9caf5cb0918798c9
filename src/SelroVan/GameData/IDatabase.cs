/*
 * Contract for a named table that can be cleared, filled from value maps, and streamed in or out.
 */
using System;
using System.IO;

namespace SelroVan.GameData
{
    public interface IDatabase
    {
        String GetTableName();
        void Clear();
        void AddItem(ValuesMap map);
        void Save(Stream stream);
        void Load(Stream stream);
        String GetFileName();
    }
}
