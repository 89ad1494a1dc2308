/*
 * Lazily created singleton that owns the StorageUnit objects: a global unit with index -1 and,
 * optionally, one unit for each of four profiles. Most calls forward to the unit chosen by
 * SetDefaultUnit. When no unit has that index they do nothing, return null or report NoStorage. A
 * device change invalidates every unit, and Update polls each unit and latches its error into
 * TriggerError. Units exist only after Init.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;

namespace LorvoTec
{
    public class StorageManager
    {
        static StorageManager Inst = null;

        /// <summary>
        /// Init reads these static flags, so they must be set before Init is called.
        /// </summary>
        public static bool HasGlobalStorage = true;
        public static bool HasProfileStorage = false;

        List<StorageUnit> m_StorageUnits;

        /// <summary>
        /// The default of -1 selects the global unit.
        /// </summary>
        int m_PlayerIndex;
        /// <summary>
        /// Update only ever sets this flag; nothing in this class clears it.
        /// </summary>
        public bool TriggerError;

        public static StorageManager GetInstance()
        {
            if (Inst == null)
            {
                Inst = new StorageManager();
            }

            return Inst;
        }

        public StorageManager()
        {
            m_PlayerIndex = -1;
            m_StorageUnits = new List<StorageUnit>();
        }

        /// <summary>
        /// Every call adds units and subscribes the handler again. Lookups then return the first
        /// unit with a matching index.
        /// </summary>
        public void Init()
        {
            StorageDevice.DeviceChanged += DeviceChangedHandler;

            // always have a global storage entry
            if (HasGlobalStorage)
            {
                m_StorageUnits.Add(new StorageUnit(-1));
            }

            // also profile storage entries (1 per player)
            if (HasProfileStorage)
            {
                // Indexes 0 to 3 match the PlayerIndex cast used when a unit requests its device.
                m_StorageUnits.Add(new StorageUnit(0));
                m_StorageUnits.Add(new StorageUnit(1));
                m_StorageUnits.Add(new StorageUnit(2));
                m_StorageUnits.Add(new StorageUnit(3));
            }
        }

        public void NotifyProfileLogout(int Index)
        {
            // This player profile has just been logged out, so no storage is available for it
            StorageUnit Unit = StorageUnit(Index);

            if (Unit != null)
            {
                Unit.Invalidate();
            }
        }

        public void SetDefaultUnit(int index)
        {
            m_PlayerIndex = index;
        }

        /// <summary>
        /// Invalidate acts only on units in the OK state, so units that are waiting or in error are
        /// unaffected.
        /// </summary>
        void DeviceChangedHandler(object sender, EventArgs e)
        {
            foreach (StorageUnit Unit in m_StorageUnits)
            {
                Unit.Invalidate();
            }
        }

        /// <summary>
        /// The unit's flag is cleared as it is copied, so each error a unit raises is passed up
        /// once.
        /// </summary>
        public void Update()
        {
            foreach (StorageUnit Unit in m_StorageUnits)
            {
                Unit.Update();

                if (Unit.TriggerError)
                {
                    TriggerError = true;
                    Unit.TriggerError = false;
                }
            }
        }

        /// <summary>
        /// A linear scan that returns the first match, or null. Profile indexes return null when
        /// HasProfileStorage was false at Init.
        /// </summary>
        public StorageUnit StorageUnit(int PlayerIndex)
        {
            foreach (StorageUnit Unit in m_StorageUnits)
            {
                if (Unit.PlayerIndex == PlayerIndex)
                {
                    return Unit;
                }
            }

            return null;
        }

        public void CommitContainers()
        {
            foreach (StorageUnit Unit in m_StorageUnits)
            {
                Unit.CommitContainer();
            }
        }

        public void WaitForStorage()
        {
            StorageUnit Unit = StorageUnit(m_PlayerIndex);

            if (Unit != null)
            {
                Unit.WaitForStorage();
            }
        }

        public void SelectStorage()
        {
            StorageUnit Unit = StorageUnit(m_PlayerIndex);

            if (Unit != null)
            {
                Unit.SelectStorage();
            }
        }

        public void CommitNoStorage()
        {
            StorageUnit Unit = StorageUnit(m_PlayerIndex);

            if (Unit != null)
            {
                Unit.CommitNoStorage();
            }
        }

        public StorageContainer GetStorageContainer()
        {
            StorageUnit Unit = StorageUnit(m_PlayerIndex);

            if (Unit != null)
            {
                return Unit.GetStorageContainer();
            }

            return null;
        }

        public void LoadStorage(string FileName, StorageConsumer consumer)
        {
            StorageUnit Unit = StorageUnit(m_PlayerIndex);

            if (Unit != null)
            {
                Unit.LoadStorage(FileName, consumer);
            }
        }

        public void SaveStorage(string FileName, StorageConsumer consumer)
        {
            StorageUnit Unit = StorageUnit(m_PlayerIndex);

            if (Unit != null)
            {
                Unit.SaveStorage(FileName, consumer);
            }
        }

        public StorageState State
        {
            get
            {
                StorageUnit Unit = StorageUnit(m_PlayerIndex);

                if (Unit != null)
                {
                    return Unit.State;
                }

                return StorageState.NoStorage;
            }
        }

        /// <summary>
        /// This blocks until the unit leaves both Wait and NoStorageError, so another thread must
        /// drive Update and the user's choice.
        /// </summary>
        public void ProfileLoadStorage(int ProfileIndex, string FileName, StorageConsumer consumer)
        {
            StorageUnit Unit = StorageUnit(ProfileIndex);

            if (Unit != null)
            {
                Unit.WaitForStorageProceed();
                Unit.LoadStorage(FileName, consumer);
            }
        }

        /// <summary>
        /// This waits only for Wait to end. In NoStorageError or NoStorage it continues, but
        /// SaveStorage writes only in OK.
        /// </summary>
        public void ProfileSaveStorage(int ProfileIndex, string FileName, StorageConsumer consumer)
        {
            StorageUnit Unit = StorageUnit(ProfileIndex);

            if (Unit != null)
            {
                Unit.WaitForStorage();
                Unit.SaveStorage(FileName, consumer);
            }
        }
    }
}
