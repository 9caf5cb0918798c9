/*
 * Keeps an in-memory table of game data records keyed by integer id, with one lazily created
 * instance and one item dictionary for each concrete database type. Records come in either as
 * ValuesMap rows through AddItem or from a binary stream through Load, and each added record is
 * passed to the ItemAdded hook. Save writes the same layout that Load reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SelroVan.Utils;

namespace SelroVan.GameData {
    public abstract class AbstractDB<ThisType, DataType> : IDatabase
        where ThisType : IDatabase, new()
        where DataType : AbstractData, new() {
        
        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so AchievementsDB
        /// has its own instance and dictionary, shared by its static and instance methods.
        /// </summary>
        private static ThisType _instance;
        private static readonly Dictionary<int, object> _items = new Dictionary<int, object>();

        public abstract int GetVersion();
        public abstract String GetTableName();
        protected AbstractDB() {}

        public static ThisType Instance() {
            if (AbstractDB<ThisType, DataType>._instance == null) {
                // For a reference type default is null, so a new ThisType is built on the first
                // call and the same object is returned afterwards.
                AbstractDB<ThisType, DataType>._instance = default(ThisType) == null ? new ThisType() : default(ThisType);
            }
            return AbstractDB<ThisType, DataType>._instance;
        }

        public static IEnumerable<DataType> Iterator() {
            // Cast is deferred and reads the live dictionary, so adding or clearing items while
            // enumerating the result throws.
            return AbstractDB<ThisType, DataType>._items.Values.Cast<DataType>();
        }

        public List<DataType> GetAll() {
            List<DataType> list = new List<DataType>();
            foreach (var item in Iterator()) {
                list.Add((DataType)item);
            }
            return list;
        }

        public static DataType Get(int id) {
            // An unknown id throws rather than returning null; call Contains first when a miss is
            // expected.
            if (!AbstractDB<ThisType, DataType>._items.ContainsKey(id))
                throw new Exception(typeof(DataType) + " not found in DB with id=" + id);
            return (DataType)AbstractDB<ThisType, DataType>._items[id];
        }

        public static int Count() {
            return AbstractDB<ThisType, DataType>._items.Count;
        }

        public static bool Contains(int id) {
            return AbstractDB<ThisType, DataType>._items.ContainsKey(id);
        }

        /// <summary>
        /// Layout: Int32 version, the Serializer block for the database's own fields, Int32 item
        /// count, then each item's own Save output.
        /// </summary>
        public void Save(Stream stream) {
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(this.GetVersion());
            Serializer.Save(this, writer);
			writer.Write(_items.Count);
			foreach (var pair in _items) {
                ((AbstractData)pair.Value).Save(writer);
			}
		}

        public void Clear() {
            _items.Clear();
            // OnClear runs after the dictionary is already empty.
            this.OnClear();
        }

        public void AddItem(ValuesMap map) {
            DataType data = new DataType();
            data.SetData(map);
            // A duplicate id replaces the earlier record, and ItemAdded still fires for the
            // replacement.
            AbstractDB<ThisType, DataType>._items[data.id] = data;
            this.ItemAdded(data);
        }

        protected virtual void ItemAdded(DataType item) { }
        protected virtual void OnClear() {}

        public static String GetFile() {
            // The type name is used, so AchievementsDB gives "AchievementsDB".
            return typeof(ThisType).Name;
        }

        public String GetFileName() {
            return GetFile();
        }

        public void Load(Stream stream) {
            BinaryReader reader = new BinaryReader(stream);
            int version = reader.ReadInt32();
            // A file whose header holds 2, read by AchievementsDB (version 1), throws here before
            // any item is read.
            if (version != this.GetVersion())
                throw new Exception(typeof(ThisType) + ": data file has wrong version(" + version + "), expected: " + this.GetVersion());
            Serializer.Load(this, reader); //read info about file itself
            int itemsCount = reader.ReadInt32();
            // Existing items are not cleared first, so loaded records merge in and any id already
            // present is overwritten.
            for (int i = 0; i < itemsCount; i++) {
                DataType item = new DataType();
                item.Load(reader);
                AbstractDB<ThisType, DataType>._items[item.id] = item;
                this.ItemAdded(item);
            }
        }
    }
}
