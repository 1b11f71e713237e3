// Stand-in of the Atlas telephony configuration: an in-memory store of dial parameters. See README.md.
using System.Collections;
using System.Collections.Generic;

namespace CALBEREL.Atlas.Telephony.Config
{
    public enum ATTDialParamQueryParam
    {
        None,
        Guid
    }

    /// <summary>
    /// Dial parameters of a location: how numbers are dialled from there.
    /// </summary>
    public class ATTDialParamObjectSerial
    {
        public ATGuid Guid { get; set; }
        public string Name { get; set; }

        internal ATTDialParamObjectSerial Copy()
        {
            return (ATTDialParamObjectSerial)MemberwiseClone();
        }
    }

    public interface IATTDialParamManager
    {
        ATTDialParamObjectSerial GetNew();
        void Modify(ref ATTDialParamObjectSerial a_dialParam);
        void Create(ref ATTDialParamObjectSerial a_dialParam);
        void Delete(ATGuid a_guid);
        ArrayList Query(ATTDialParamQueryParam a_param, string a_value);
    }

    public interface IATTConfigManager
    {
        IATTDialParamManager DialParamManager { get; }
    }

    public class ATTConfigManager : IATTConfigManager
    {
        private static readonly DialParamManagerImpl s_dialParams = new DialParamManagerImpl();

        public ATTConfigManager(bool a_server)
        {
        }

        public IATTDialParamManager DialParamManager
        {
            get { return s_dialParams; }
        }

        private class DialParamManagerImpl : IATTDialParamManager
        {
            private readonly Dictionary<ATGuid, ATTDialParamObjectSerial> m_store = new Dictionary<ATGuid, ATTDialParamObjectSerial>();

            public ATTDialParamObjectSerial GetNew()
            {
                return new ATTDialParamObjectSerial { Guid = ATGuid.NewGuid() };
            }

            public void Create(ref ATTDialParamObjectSerial a_dialParam)
            {
                lock (m_store)
                {
                    m_store.Add(a_dialParam.Guid, a_dialParam.Copy());
                }
            }

            public void Modify(ref ATTDialParamObjectSerial a_dialParam)
            {
                lock (m_store)
                {
                    if (!m_store.ContainsKey(a_dialParam.Guid))
                    {
                        throw new KeyNotFoundException("Dial parameters not found: " + a_dialParam.Guid);
                    }
                    m_store[a_dialParam.Guid] = a_dialParam.Copy();
                }
            }

            public void Delete(ATGuid a_guid)
            {
                lock (m_store)
                {
                    if (!m_store.Remove(a_guid))
                    {
                        throw new KeyNotFoundException("Dial parameters not found: " + a_guid);
                    }
                }
            }

            public ArrayList Query(ATTDialParamQueryParam a_param, string a_value)
            {
                var result = new ArrayList();
                lock (m_store)
                {
                    foreach (ATTDialParamObjectSerial dialParam in m_store.Values)
                    {
                        if (a_param == ATTDialParamQueryParam.None || dialParam.Guid == new ATGuid(a_value))
                        {
                            result.Add(dialParam.Copy());
                        }
                    }
                }
                return result;
            }
        }
    }
}
