// Stand-in of the Atlas configuration directory: an in-memory tree of objects, each with a class and attributes.
// Plain and small; only the members that the VDir module calls. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALBEREL.Atlas.Directory
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ATDirectoryClassAttribute : Attribute
    {
        public ATDirectoryClassAttribute(string a_objectClass)
        {
            ObjectClass = a_objectClass;
        }

        public string ObjectClass { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ATDirectoryClassMemberAttribute : Attribute
    {
        public ATDirectoryClassMemberAttribute(string a_attributeName)
            : this(a_attributeName, 0)
        {
        }

        public ATDirectoryClassMemberAttribute(string a_attributeName, int a_size)
        {
            AttributeName = a_attributeName;
        }

        public string AttributeName { get; private set; }
    }

    /// <summary>
    /// Base of the classes stored in the directory: the fields marked [ATDirectoryClassMember] are its attributes.
    /// </summary>
    public class ATDirectoryClass
    {
        public ATDirectoryClass()
            : this(ATGuid.NewGuid())
        {
        }

        public ATDirectoryClass(ATGuid a_guid)
        {
            ObjectGuid = a_guid;
        }

        public ATGuid ObjectGuid { get; private set; }

        public string RDN { get; private set; }

        public void Insert(string a_rdn, ATGuid a_parentGuid)
        {
            var entry = new ATDirectoryServices.Entry { Parent = a_parentGuid, Rdn = a_rdn, ObjectClass = GetType().GetCustomAttribute<ATDirectoryClassAttribute>().ObjectClass };
            WriteMembers(entry);
            ATDirectoryServices.Add(ObjectGuid, entry);
            RDN = a_rdn;
        }

        public virtual void Read(ATGuid a_guid)
        {
            ATDirectoryServices.Entry entry = ATDirectoryServices.Get(a_guid);
            ObjectGuid = a_guid;
            RDN = entry.Rdn;
            foreach (var member in Members())
            {
                if (entry.Attributes.TryGetValue(member.Key, out object value))
                {
                    member.Value.SetValue(this, value);
                }
            }
        }

        public void Modify(bool a_replaceAll)
        {
            WriteMembers(ATDirectoryServices.Get(ObjectGuid));
        }

        public void Delete()
        {
            ATDirectoryServices.Remove(ObjectGuid);
        }

        private void WriteMembers(ATDirectoryServices.Entry a_entry)
        {
            foreach (var member in Members())
            {
                a_entry.Attributes[member.Key] = member.Value.GetValue(this);
            }
        }

        private IEnumerable<KeyValuePair<string, FieldInfo>> Members()
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var attribute = field.GetCustomAttribute<ATDirectoryClassMemberAttribute>();
                    if (attribute != null)
                    {
                        yield return new KeyValuePair<string, FieldInfo>(attribute.AttributeName, field);
                    }
                }
            }
        }
    }

    public class ATDirectoryPropertyValueCollection
    {
        public object[] ValueArray { get; set; }
    }

    public class ATDirectoryProperty
    {
        public ATDirectoryPropertyValueCollection Values { get; } = new ATDirectoryPropertyValueCollection();
    }

    public class ATDirectoryObject
    {
        public ATGuid ObjectGuid { get; set; }

        public Dictionary<string, ATDirectoryProperty> Properties { get; } = new Dictionary<string, ATDirectoryProperty>();
    }

    public class ATDirectoryObjectDictionary : List<ATDirectoryObject>
    {
    }

    public static class ATDirectoryServices
    {
        internal class Entry
        {
            public ATGuid Parent { get; set; }
            public string Rdn { get; set; }
            public string ObjectClass { get; set; }
            public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        }

        private static readonly object s_lock = new object();
        private static readonly Dictionary<ATGuid, Entry> s_entries = new Dictionary<ATGuid, Entry>();

        internal static void Add(ATGuid a_guid, Entry a_entry)
        {
            lock (s_lock)
            {
                if (s_entries.ContainsKey(a_guid))
                {
                    throw new InvalidOperationException("Directory object exists already: " + a_guid);
                }
                s_entries.Add(a_guid, a_entry);
            }
        }

        internal static Entry Get(ATGuid a_guid)
        {
            lock (s_lock)
            {
                if (!s_entries.TryGetValue(a_guid, out Entry entry))
                {
                    throw new KeyNotFoundException("Directory object not found: " + a_guid);
                }
                return entry;
            }
        }

        internal static void Remove(ATGuid a_guid)
        {
            lock (s_lock)
            {
                Get(a_guid);
                foreach (ATGuid child in s_entries.Where(e => e.Value.Parent == a_guid).Select(e => e.Key).ToList())
                {
                    Remove(child);
                }
                s_entries.Remove(a_guid);
            }
        }

        /// <summary>
        /// The children of an object whose class is one of the given ones, with the requested attributes.
        /// </summary>
        public static ATDirectoryObjectDictionary GetChildObjects(ATGuid a_parentGuid, string[] a_propertyNames, string[] a_objectClasses, bool a_subtree)
        {
            var result = new ATDirectoryObjectDictionary();
            lock (s_lock)
            {
                foreach (var pair in s_entries.Where(e => e.Value.Parent == a_parentGuid && (a_objectClasses.Length == 0 || a_objectClasses.Contains(e.Value.ObjectClass))))
                {
                    var obj = new ATDirectoryObject { ObjectGuid = pair.Key };
                    foreach (string name in a_propertyNames)
                    {
                        pair.Value.Attributes.TryGetValue(name, out object value);
                        obj.Properties[name] = new ATDirectoryProperty();
                        obj.Properties[name].Values.ValueArray = new[] { value };
                    }
                    result.Add(obj);
                    if (a_subtree)
                    {
                        result.AddRange(GetChildObjects(pair.Key, a_propertyNames, a_objectClasses, true));
                    }
                }
            }
            return result;
        }
    }
}
