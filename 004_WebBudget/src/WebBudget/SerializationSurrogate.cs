/*
 * Lets a formatter handle objects with DataTable or DataSet members by moving those values out of
 * the stream. On write, each such value is handed to SerializerData under a generated key, and
 * only the key string is written. On read, that key is fetched back and passed to
 * SerializerData.DeserializeData. All other members pass through the SerializationInfo as they
 * are, matched by member name in both directions.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Data;
using AjaxPro;
using System.Data.SqlClient;
using System.Web.UI;
using System.Threading;
using Microsoft.ApplicationBlocks.Data;

namespace WebBudget {
    #region
    //Класс, предназначенный для сериализации/десериализации объектов, сериализация которых штатными средствами невозможна (DataSet, DataTable)
    public sealed class SerializationSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(Object obj, SerializationInfo info, StreamingContext context)
        {
            // Get the list of SERIALIZABLE fields/properties
            MemberInfo[] mi = FormatterServices.GetSerializableMembers(obj.GetType());
            // Read the member values into an Object[] for serialization
            Object[] o = FormatterServices.GetObjectData(obj, mi);
            for (int i = 0; i < mi.Length; i++)
            {
                string nm = mi[i].Name;
                if (o[i] != null)
                {
                    // Here the runtime type must equal DataTable or DataSet exactly, while on read
                    // the choice is made from the declared field type.
                    if (o[i].GetType() == typeof(DataTable) || o[i].GetType() == typeof(DataSet))
                    {
                        // The key is the member name plus a tick count, e.g.
                        // "table_638000000000000000"; the tick value is kept strictly increasing
                        // so keys made within one tick stay distinct.
                        string key = String.Format("{0}_{1}", nm, NextKeyTicks());
                        SerializerData.SerializeData(key, o[i]);
                        info.AddValue(nm, key);
                    }
                    else { info.AddValue(nm, o[i]); }
                }
                else
                {
                    // Null members are still written, so reading finds an entry under every member
                    // name.
                    info.AddValue(nm, o[i]);
                }
            }
        }

        public Object SetObjectData(Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            try
            {
                // Get the list of SERIALIZABLE fields/properties
                MemberInfo[] mi = FormatterServices.GetSerializableMembers(obj.GetType());
                // Values to populate the object members with
                Object[] o = new Object[mi.Length];
                for (int i = 0; i < mi.Length; i++)
                {                    
                    // GetSerializableMembers yields fields, so the cast holds for each member.
                    FieldInfo fi = (FieldInfo)mi[i];                    
                    object data = null; 
                    if (fi.FieldType == typeof(DataTable) || fi.FieldType == typeof(DataSet))
                    {
                        // For these fields the stream holds the key string written by
                        // GetObjectData, not the data itself.
                        data = info.GetValue(mi[i].Name, typeof(string));
                        if (data != null)
                        {
                            o[i] = SerializerData.DeserializeData(data.ToString());
                        }
                    }
                    else
                    {
                        data = info.GetValue(mi[i].Name, fi.FieldType);
                        o[i] = Convert.ChangeType(data, fi.FieldType);            
                    }
                }
                return FormatterServices.PopulateObjectMembers(obj, mi, o);
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Last tick value handed out as a key suffix. It is static, so all instances and threads
        /// share it, and it is read and written only through Interlocked.
        /// </summary>
        private static long lastKeyTicks;

        /// <summary>
        /// Returns the current tick count, or last + 1 when the clock has not moved past the last
        /// value. For example, last = 100 and now = 100 gives 101, and a later now = 105 gives 105.
        /// If another thread changes the value between the read and the compare-exchange, the loop
        /// retries against the new value.
        /// </summary>
        private static long NextKeyTicks()
        {
            long now = DateTime.Now.Ticks;
            while (true)
            {
                long last = Interlocked.Read(ref lastKeyTicks);
                long next = now > last ? now : last + 1;
                if (Interlocked.CompareExchange(ref lastKeyTicks, next, last) == last) return next;
            }
        }
    }
    #endregion
}
