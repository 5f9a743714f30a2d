using System;
using System.Collections;
using System.ComponentModel;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// Base of the tool-model collections looked up by id and by logical name (ECID, CEID, RPTID,
    /// ALID). The index follows Clear and Remove, so an id that the host deleted (S2F33) can be
    /// defined again. A duplicate id throws, so a model file holding one
    /// fails to load.
    /// </summary>
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public abstract class IndexedCollection : ArrayList
    {
        private Hashtable hashId = new Hashtable();

        protected abstract long IdOf(object obj);

        protected abstract string LogicalNameOf(object obj);

        protected object AddItem(object obj)
        {
            long id = IdOf(obj);
            if (hashId.ContainsKey(id))
            {
                throw new ArgumentException(GetType().Name.Replace("Collection", "") + " id " + id + " is defined twice");
            }
            base.Add(obj);
            Index(obj);
            return obj;
        }

        private void Index(object obj)
        {
            hashId[IdOf(obj)] = obj;
            // As in SVIDCollection, the first item with a logical name keeps it.
            string logicalName = LogicalNameOf(obj);
            if (logicalName != null && !hashId.ContainsKey(logicalName))
            {
                hashId[logicalName] = obj;
            }
        }

        /// <summary>Null when no item has the logical name.</summary>
        protected object Find(string logicalName)
        {
            return logicalName == null ? null : hashId[logicalName];
        }

        public override void Clear()
        {
            base.Clear();
            hashId.Clear();
        }

        public override void Remove(object obj)
        {
            base.Remove(obj);
            hashId.Clear();
            foreach (object item in this)
            {
                Index(item);
            }
        }
    }
}
