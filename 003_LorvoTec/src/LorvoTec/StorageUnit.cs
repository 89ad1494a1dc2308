/*
 * Tracks one storage device and its open container, for the global slot or one player, as a small
 * state machine. Starting in Wait, Update asks the Guide device selector for a device, and the
 * asynchronous callback moves the unit to OK with an open container or to NoStorageError.
 * NoStorageError is resolved by SelectStorage, which retries, or by CommitNoStorage, which gives
 * up. Exceptions while opening, loading or saving drop the unit back to Wait so that a device is
 * requested again. Load and Save only act in OK.
 */
using System;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using System.IO;

namespace LorvoTec
{
    public class StorageUnit
    {
        int m_PlayerIndex;
        StorageDevice m_StorageDevice;
        /// <summary>
        /// This flag is true while a selector request is pending and stops Update from issuing a
        /// second one.
        /// </summary>
        bool m_DeviceRequested;
        /// <summary>
        /// This is raised when the selector returns no usable device; StorageManager.Update reads
        /// and clears it.
        /// </summary>
        public bool TriggerError;

        StorageContainer m_StorageContainer;

        /// <summary>
        /// The field is volatile so that the sleep loops in WaitForStorage re-read it on each pass.
        /// </summary>
        volatile StorageState m_State;

        public StorageUnit(int index)
        {
            m_PlayerIndex = index;
            m_StorageDevice = null;

            m_State = StorageState.Wait;
        }

        /// <summary>
        /// This changes only the index; the state, device and container stay as they were.
        /// </summary>
        public void SetPlayer(int PlayerIndex)
        {
            m_PlayerIndex = PlayerIndex;
        }

        public StorageState State
        {
            get
            {
                return m_State;
            }
        }

        public int PlayerIndex
        {
            get
            {
                return m_PlayerIndex;
            }
        }

        /// <summary>
        /// For a player unit, the profile state decides the path: OK drives the device request,
        /// NotAvailable gives NoStorage with no device, and any other state invalidates.
        /// </summary>
        public void Update()
        {
            // invalidate device when controller signs out
            if (m_PlayerIndex != -1)
            {
                PlayerProfile Profile = PlayerProfileManager.GetInstance().Profile(m_PlayerIndex);
                ProfileState state = Profile.State;

                switch (state)
                {
                    case ProfileState.OK: UpdateStorage(); break;
                    case ProfileState.NotAvailable: m_State = StorageState.NoStorage; break;
                    default: Invalidate(); break;
                }
            }
            else
            {
                UpdateStorage();
            }
        }

        /// <summary>
        /// A request is made only in Wait, with none pending, and when there is no connected
        /// device.
        /// </summary>
        void UpdateStorage()
        {
            if (m_State == StorageState.Wait)
            {
                if (!m_DeviceRequested)
                {
                    if (!IsStorageDeviceValid())
                    {
                        RequestDevice();
                    }
                }
            }
        }

        /// <summary>
        /// This acts only in OK, which is when a container is open. In any other state,
        /// NoStorageError for example, it does nothing.
        /// </summary>
        public void Invalidate()
        {
            if (m_State == StorageState.OK)
            {
                m_DeviceRequested = false;

                m_State = StorageState.Wait;
                m_StorageDevice = null;

                m_StorageContainer.Dispose();
                m_StorageContainer = null;
            }
        }

        /// <summary>
        /// While the Guide is visible nothing happens and the pending flag stays false, so the next
        /// Update tries again. The global unit opens the selector without a player, and a player
        /// unit passes its index cast to PlayerIndex.
        /// </summary>
        public void RequestDevice()
        {
            if (!Guide.IsVisible)
            {
                try
                {
                    m_DeviceRequested = true;

                    if (IsGlobal())
                    {
                        Guide.BeginShowStorageDeviceSelector(DeviceSelectorCallbackStatic, this);
                    }
                    else
                    {
                        Guide.BeginShowStorageDeviceSelector((PlayerIndex)m_PlayerIndex, DeviceSelectorCallbackStatic, this);
                    }
                }
                catch (Exception e)
                {
                    // The flag is cleared so that the next Update can issue the request again.
                    m_DeviceRequested = false;
                    Debug.GetInstance().AddText("Storage.E: " + e.Message);
                }
            }
        }

        private bool IsGlobal()
        {
            return (m_PlayerIndex == -1);
        }

        public bool IsStorageDeviceValid()
        {
            return ((m_StorageDevice != null) && m_StorageDevice.IsConnected);
        }

        private void CloseContainer()
        {
            if (m_StorageContainer != null)
            {
                m_StorageContainer.Dispose();
                m_StorageContainer = null;
            }
        }

        private void OpenContainer()
        {
            // The container is named by the game title, and m_StorageDevice must already be set.
            m_StorageContainer = m_StorageDevice.OpenContainer(GameProgress.GetTitle());
        }

        /// <summary>
        /// Polls every 1 ms. Wait ends only when the selector callback completes or when Update
        /// sees an unavailable profile, so without either of those the loop never returns.
        /// </summary>
        public void WaitForStorage()
        {
            while (State == StorageState.Wait)
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// This also keeps waiting through NoStorageError, until SelectStorage returns the unit to
        /// Wait or CommitNoStorage sets NoStorage.
        /// </summary>
        public void WaitForStorageProceed()
        {
            while ((State == StorageState.Wait) || (State == StorageState.NoStorageError))
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Valid only in NoStorageError. It resets the unit so that the next Update opens the
        /// selector again.
        /// </summary>
        public void SelectStorage()
        {
            if (m_State == StorageState.NoStorageError)
            {
                m_State = StorageState.Wait;
                m_DeviceRequested = false;
                m_StorageDevice = null;
                m_StorageContainer = null;
            }
        }

        /// <summary>
        /// Accepts running without storage. Update does not request a device again from NoStorage,
        /// because UpdateStorage only acts in Wait.
        /// </summary>
        public void CommitNoStorage()
        {
            if (m_State == StorageState.NoStorageError)
            {
                m_State = StorageState.NoStorage;
            }
        }

        /// <summary>
        /// When the device is still connected, the current container is disposed and a new one is
        /// opened on the same device. Any failure returns the unit to Wait so that a device is
        /// requested again.
        /// </summary>
        public void CommitContainer()
        {
            try
            {
                if (IsStorageDeviceValid())
                {
                    CloseContainer();
                    OpenContainer();
                }
            }
            catch (Exception e)
            {
                Debug.GetInstance().AddText("Storage exception (cc): " + e.Message);

                m_State = StorageState.Wait;
                m_DeviceRequested = false;
                m_StorageDevice = null;
            }
        }

        /// <summary>
        /// If the result is not completed, nothing changes and the request stays marked as pending.
        /// Otherwise a connected device opens its container and moves the unit to OK, and a missing
        /// or disconnected device leads to NoStorageError with TriggerError raised.
        /// </summary>
        private void DeviceSelectorCallback(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                m_StorageDevice = Guide.EndShowStorageDeviceSelector(result);
                m_DeviceRequested = false;

                result = null;
                try
                {
                    if (IsStorageDeviceValid())
                    {
                        OpenContainer();
                        m_State = StorageState.OK;
                    }
                    else
                    {
                        m_State = StorageState.NoStorageError;
                        TriggerError = true;
                    }
                }
                catch (Exception e)
                {
                    Debug.GetInstance().AddText("Storage exception: " + e.Message);

                    m_State = StorageState.Wait;
                    m_DeviceRequested = false;
                    m_StorageDevice = null;
                }
            }
        }

        /// <summary>
        /// If the file does not exist, the consumer is not called. An exception, including one
        /// thrown by the consumer, closes the container and resets the unit to Wait.
        /// </summary>
        public void LoadStorage(string FileName, StorageConsumer consumer)
        {
            if (m_State == StorageState.OK)
            {
                try
                {
                    StorageContainer container = m_StorageContainer;
                    string saveGamePath = Path.Combine(container.Path, FileName);

                    if (File.Exists(saveGamePath))
                    {
                        using (FileStream fs = File.Open(saveGamePath, FileMode.Open))
                        {
                            consumer.LoadData(fs);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.GetInstance().AddText("Storage exception (load storage): " + e.Message);

                    CloseContainer();
                    m_State = StorageState.Wait;
                    m_DeviceRequested = false;
                    m_StorageDevice = null;
                }
            }
        }

        public void SaveStorage(string FileName, StorageConsumer consumer)
        {
            if (m_State == StorageState.OK)
            {
                try
                {
                    StorageContainer container = GetStorageContainer();
                    string saveGamePath = Path.Combine(container.Path, FileName);

                    // File.Create overwrites any existing file of the same name.
                    using (FileStream fs = File.Create(saveGamePath))
                    {
                        consumer.SaveData(fs);
                    }
                }
                catch (Exception e)
                {
                    Debug.GetInstance().AddText("Storage exception (save storage): " + e.Message);

                    CloseContainer();
                    m_State = StorageState.Wait;
                    m_DeviceRequested = false;
                    m_StorageDevice = null;
                }
            }
        }

        public StorageContainer GetStorageContainer()
        {
            return m_StorageContainer;
        }

        /// <summary>
        /// The instance is recovered from AsyncState, which RequestDevice set to this.
        /// </summary>
        static private void DeviceSelectorCallbackStatic(IAsyncResult result)
        {
            if (result != null)
            {
                StorageUnit Unit = (StorageUnit)result.AsyncState;

                Unit.DeviceSelectorCallback(result);
            }
        }
    }
}
