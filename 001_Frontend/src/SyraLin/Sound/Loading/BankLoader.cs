/*
 * Loads FMOD Studio banks from data storage, keeping one cached loader per identifier. Get builds
 * a loader whose path comes from the identifier's name. Load reads the bank file either as a
 * memory view (in game engine mode) or as a byte array, starts a non-blocking bank load from it,
 * and passes an OnLoadedData to the Manager to finish later. FreeBanksMemory closes any memory
 * views still held and empties the cache.
 */
using System.Collections.Generic;
using FMOD.Studio;
using RESULT = FMOD.RESULT;

using SyraLin.Storage;

namespace SyraLin.Sound.Loading
{
    public class BankLoader
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            s_Loaders = null;
        }

        internal static void VersionChangeRestart()
        {
            s_Loaders = new Dictionary<Identifier, BankLoader>();
        }

        internal static void VersionChangeInit()
        {
            s_Loaders = new Dictionary<Identifier, BankLoader>();
        }

        /// <summary>
        /// Loader cache. VersionChangeReset sets it to null, so Restart or Init must run before Get
        /// or FreeBanksMemory is used.
        /// </summary>
        static Dictionary<Identifier, BankLoader> s_Loaders = new Dictionary<Identifier, BankLoader>();
        
        public delegate void OnLoaded(bool _success);

        public static BankLoader Get(Identifier _id)
        {
            if (!s_Loaders.ContainsKey(_id))
            {
                s_Loaders[_id] = new BankLoader(_id);
            }
            return s_Loaders[_id];
        }
        /// <summary>
        /// After this, Get builds fresh loaders that hold no bank.
        /// </summary>
        public static void FreeBanksMemory()
        {
            foreach (BankLoader entry in s_Loaders.Values)
            {
                entry.FreeMemory();
            }
            s_Loaders.Clear();
        }
        
        Bank m_Bank;
        /// <summary>
        /// Memory view kept open after the pointer-based load unless zeroDataLength is reported;
        /// FreeMemory closes it.
        /// </summary>
        SyraLin.Storage.IDataMemoryView m_MemoryView;

        public readonly string BankPath;

        public delegate void OnLoadedBank(Bank _bank);

        /// <summary>
        /// Pairs a bank that is still loading with the callback waiting for it. IsLoaded is true
        /// only for LOADED and false on an FMOD error. Invoke passes the bank on success or null on
        /// failure, and does nothing when there is no callback.
        /// </summary>
        public class OnLoadedData
        {
            public Bank Bank;

            OnLoadedBank m_Callback;

            public OnLoadedData( Bank _bank, OnLoadedBank _callback )
            {
                Bank = _bank;
                m_Callback = _callback;
            }
            public bool IsLoaded
            {
                get
                {
                    LOADING_STATE state;

                    var result = Bank.getLoadingState(out state);

                    if (!Manager.IsResultOk(result))
                    {
                        return false;
                    }

                    return state == LOADING_STATE.LOADED;
                }
            }
            public void Invoke( bool _success )
            {
                if (m_Callback != null)
                {
                    m_Callback(_success ? Bank : null);
                }
            }
        }

        /// <summary>
        /// Stores the resulting bank, or null on failure, in m_Bank, and reports success as a
        /// non-null bank.
        /// </summary>
        public void Load( FMOD.Studio.System _system, OnLoaded _callback )
        {
            Load(_system, BankPath, (Bank _bank) =>
            {
                m_Bank = _bank;

                if (_callback != null)
                {
                    _callback(m_Bank != null);
                }
            });
        }

        /// <summary>
        /// Both branches read the file at "DATA:" + _path. If getting the data or starting the bank
        /// load fails, _callback(null) is called at once. A load that starts is handed to
        /// Manager.Instance.OnBankLoaderAdded and reaches _callback only from there; with a null
        /// callback nothing is handed over.
        /// </summary>
        void Load(FMOD.Studio.System _system, string _path, OnLoadedBank _callback)
        {
            MemoryViewOpened memoryViewOpened = null;
            DataLoaded dataLoaded = null;

            if (Manager.Instance.EngineMode == Manager.EEngineMode.Game)
            {
                string sourcePath = "DATA:" + _path;

                if (memoryViewOpened == null)
                {
                    memoryViewOpened = delegate(string _sourcePath, IDataMemoryView _memoryView)
                    {
                        if (_memoryView != null)
                        {
                            m_MemoryView = _memoryView;

                            Bank bank = null;

                            bool zeroDataLength;

                            // NONBLOCKING lets the call return before the bank has finished
                            // loading, which is why completion is checked later through
                            // OnLoadedData.
                            RESULT result = _system.loadBankMemoryPtr( _memoryView.Pointer, (int)_memoryView.Length, LOAD_BANK_FLAGS.NONBLOCKING, out bank, out zeroDataLength );

                            // When zeroDataLength is reported, the view is closed at once and not
                            // kept.
                            if ( zeroDataLength )
                            {
                                m_MemoryView.CloseView();
                                m_MemoryView = null;
                            }

                            if (!Manager.IsResultOk(result))
                            {
                                if (_callback != null)
                                {
                                    _callback(null);
                                }
                                return;
                            }

                            if (_callback != null)
                            {
                                Manager.Instance.OnBankLoaderAdded(new OnLoadedData(bank, _callback));
                            }
                        }
                        else
                        {
                            if (_callback != null)
                            {
                                _callback(null);
                            }
                        }
                    };
                }

                Storage.Manager.OpenMemoryView( sourcePath, memoryViewOpened, true);
            }
            else
            {
                string sourcePath = "DATA:" + _path;

                if (dataLoaded == null)
                {
                    dataLoaded = delegate(string _sourcePath, byte[] _dataBuffer)
                    {
                        if (_dataBuffer != null)
                        {
                            Bank bank = null;

                            // Here the whole file arrives as a managed byte array rather than a
                            // memory view, so FreeMemory has nothing to close.
                            RESULT result = _system.loadBankMemory(_dataBuffer, LOAD_BANK_FLAGS.NONBLOCKING, out bank);

                            if (!Manager.IsResultOk(result))
                            {
                                if (_callback != null)
                                {
                                    _callback(null);
                                }
                                return;
                            }

                            if (_callback != null)
                            {
                                Manager.Instance.OnBankLoaderAdded(new OnLoadedData(bank, _callback));
                            }
                        }
                        else
                        {
                            if (_callback != null)
                            {
                                _callback(null);
                            }
                        }
                    };
                }

                Storage.Manager.LoadData( sourcePath, dataLoaded );
            }
        }

        public void FreeMemory()
        {
            if (m_MemoryView != null)
            {
                m_MemoryView.CloseView();
                m_MemoryView = null;
            }
        }

        /// <summary>
        /// Only the lowercased part of the name after the last '/' is used. For example,
        /// "Banks/Music" gives "audio/banks/mobile/music.bank", and a name without '/' is used
        /// whole.
        /// </summary>
        BankLoader(Identifier _id)
        {
            string bankName = _id.Name.ToLower();

            int lastIndexOf = bankName.LastIndexOf('/');

            if( lastIndexOf != -1 )
            {
                bankName = bankName.Substring(lastIndexOf + 1);
            }

            BankPath = string.Format("{0}/{1}{2}", "audio/banks/mobile", bankName, ".bank");
        }
    }
}
