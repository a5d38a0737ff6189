/*
 * Drives a Bluetooth LE session that sends a fixed sequence of commands to a logger and reports
 * progress to the screen that started it. Once the link is up and services are found, two
 * descriptor writes turn on indications for the credit characteristic and notifications for the
 * data characteristic. Then, for each command, two one-byte credit writes are followed by the
 * command write, and the logger's reply either moves on to the next command or ends the session
 * with an error. The step reached is held in m_connectionState; each Android callback moves it on
 * and calls HandleConnectionStates to start the next write. Results reach the UI through an
 * IGattCallbackListener such as the nested GattResultListener.
 */
using Android.Bluetooth;
using Android.Runtime;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using AndroidPrimeDeploy.DataModels;

namespace AndroidPrimeDeploy.Callbacks
{
    public class Gattcallback : BluetoothGattCallback
    {
        /// <summary>
        /// Add more here if more commands are required
        /// </summary>
        private static readonly byte[] m_Commands = new byte[]
        {
            Constants.COM_COMMAND_KEEP_ALIVE, Constants.COM_COMMAND_SET_DATE_TIME, Constants.COM_COMMAND_LOGGER_INFO,
            Constants.COM_COMMAND_USER_CONFIG_WRITE, Constants.COM_COMMAND_MODEM_CONFIG_WRITE, Constants.COM_COMMAND_HTTP_CONFIG_WRITE,
            Constants.COM_COMMAND_TIME_SYNC_CONFIG_WRITE,
            Constants.COM_COMMAND_SCRIPT_WRITE, Constants.COM_COMMAND_SCRIPT_WRITE, Constants.COM_COMMAND_SCRIPT_WRITE, Constants.COM_COMMAND_SCRIPT_WRITE,
            Constants.COM_COMMAND_SCRIPT_WRITE, Constants.COM_COMMAND_SCRIPT_WRITE, Constants.COM_COMMAND_SCRIPT_WRITE, Constants.COM_COMMAND_SCRIPT_WRITE,
            Constants.COM_COMMAND_DIAGNOSTICS, Constants.COM_COMMAND_SET_RUN, Constants.COM_COMMAND_SET_LOCATION, Constants.COM_COMMAND_SET_COMMISSIONING_TIME
        };

        /// <summary>
        /// Forwards session events to the activity passed as the context. Most methods compare the
        /// exact runtime type, so only ProgramActivity or ConfigureActivity themselves are served,
        /// and for any other context those methods do nothing.
        /// </summary>
        public class GattResultListener : IGattCallbackListener {
            private readonly Android.Content.Context m_context;

            public GattResultListener(Android.Content.Context context)
            {
                m_context = context;
            }

            public void Success()
            {
                var type = m_context.GetType();
                if (type == typeof(ScreenActivities.ProgramActivity))
                {
                    var cntxt = m_context as ScreenActivities.ProgramActivity;
                    cntxt.SuccessSendingCommands();
                }
                else if (type == typeof(ConfigureActivity))
                {
                    var cntxt = m_context as ConfigureActivity;
                    cntxt.SuccessSendingCommands();
                }
            }

            /// <summary>
            /// This method does no type check: the context must be a ProgramActivity, or the
            /// as-cast gives null and the call throws.
            /// </summary>
            public void SuccessKeepAlive()
            {
                var cntxt = m_context as ScreenActivities.ProgramActivity;
                cntxt.SuccessSendingKeepAlive();
              
            }

            public void Failure(string ErrorMessage)
            {
                var type = m_context.GetType();
                if (type == typeof(ScreenActivities.ProgramActivity))
                {
                    var cntxt = m_context as ScreenActivities.ProgramActivity;
                    cntxt.SetErrorMessage(ErrorMessage);
                }
                else if (type == typeof(ConfigureActivity))
                {
                    var cntxt = m_context as ConfigureActivity;
                    cntxt.SetErrorMessage(ErrorMessage);
                }
            }

            public void MessageView(string Message)
            {
                var type = m_context.GetType();
                if (type == typeof(ScreenActivities.ProgramActivity))
                {
                    var cntxt = m_context as ScreenActivities.ProgramActivity;
                    cntxt.SetCommandMessage(Message);
                }
                else if (type == typeof(ConfigureActivity))
                {
                    var cntxt = m_context as ConfigureActivity;
                    cntxt.SetCommandMessage(Message);
                }
            }

            public void LoggerMessage(string Message)
            {
                var type = m_context.GetType();
                if (type == typeof(ScreenActivities.ProgramActivity))
                {
                    var cntxt = m_context as ScreenActivities.ProgramActivity;
                    cntxt.SetFinalResultMessage(Message);
                }
                else if (type == typeof(ConfigureActivity))
                {
                    var cntxt = m_context as ConfigureActivity;
                    cntxt.SetFinalResultMessage(Message);
                }
            }

            /// <summary>
            /// Only a ProgramActivity receives the serial number; for a ConfigureActivity context
            /// nothing happens.
            /// </summary>
            public void SendSerialNumberToActivity(string serial)
            {
                var type = m_context.GetType();
                if (type == typeof(ScreenActivities.ProgramActivity))
                {
                    var cntxt = m_context as ScreenActivities.ProgramActivity;
                    cntxt.SetSerialNumber(serial);
                }
            }

            public void Disconnected()
            {
                var type = m_context.GetType();
                if (type == typeof(ScreenActivities.ProgramActivity))
                {
                    var cntxt = m_context as ScreenActivities.ProgramActivity;
                    cntxt.Disconnected();
                }
                else if (type == typeof(ConfigureActivity))
                {
                    var cntxt = m_context as ConfigureActivity;
                    cntxt.Disconnected();
                }
            }
        }

        /// <summary>
        /// Position in m_Commands of the command in progress. The list has 19 entries, 0 to 18. The
        /// script-write command fills positions 7 to 14, which WriteData maps to the eight
        /// file-command parts, and GotoNextCommand ends the session once index passes 18. Because
        /// it is static, every Gattcallback instance shares it.
        /// </summary>
        private static int index = 0;
        /// <summary>
        /// Command byte that the next WriteData sends. GotoNextCommand keeps it in step with index,
        /// and it goes back to the first entry when a session ends.
        /// </summary>
        private byte m_CurrentCommand = m_Commands[0];

        /// <summary>
        /// Settings from the second SetListener overload, passed to CommandBuilder with every
        /// command.
        /// </summary>
        private readonly ConfigureModel m_modelData = new ConfigureModel();
        /// <summary>
        /// Filled from the keep-alive reply and shown in the logger summary; it stays empty until
        /// that reply arrives.
        /// </summary>
        private string serialnumber = "";

        private IGattCallbackListener m_resultListener;
        private System.Timers.Timer connectionTimeOut;
        private ProfileState m_currentState;
        private ConnectionState m_connectionState;

        /// <summary>
        /// Set from the logger-info reply. While it is LoggerType.none, WriteData will not send the
        /// user-config command.
        /// </summary>
        private LoggerType CurrentLoggerType;
        /// <summary>
        /// Raw logger-info reply, formatted by PopulateLoggerInfo when the session finishes.
        /// </summary>
        private byte[] LoggerInfoArray;

        /// <summary>
        /// Steps of the exchange. AwaitingResponse has no case in HandleConnectionStates, so
        /// entering it sends nothing and the session waits for OnCharacteristicChanged.
        /// </summary>
        private enum ConnectionState
        {
            TransferFromPeripheralCredits = 1,
            TransferFromPeripheralData = 2,
            WriteToPeripheralCredits = 3,
            WriteToPeripheralData = 4,
            AwaitingResponse = 5,
            CreditToReadData = 6,
            Disconnect = 7,
            TimeoutError = 9,
            Error = 8,
            USBTestOnlyRecieved = 10,
            InvalidLogggerType = 11
        }

        public void SetListener(IGattCallbackListener listener)
        {
            m_resultListener = listener;
        }

        /// <summary>
        /// One of the two overloads must be called before connecting, because the callbacks
        /// dereference m_resultListener directly.
        /// </summary>
        public void SetListener(IGattCallbackListener listener, int StartHours, int StartMinutes, int CommDelay, float Frequency)
        {
            m_resultListener = listener;

            m_modelData.StartHours = StartHours;
            m_modelData.StartMinutes = StartMinutes;
            m_modelData.CommissionDelayMinutes = CommDelay;
            // The cast truncates, so digits past the first decimal are dropped: 1.25 hours gives
            // 12.
            m_modelData.TimeSyncFrequency = (int)(Frequency * 10); //this 10x's the number of the frequency e.g. 2.3 hours = 23
        }

        #region events
        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            m_currentState = newState;
            System.Console.WriteLine("Connected state changed");
            // Discovery completes in OnServicesDiscovered, which sets the same state again and
            // starts the first descriptor write.
            if (newState == ProfileState.Connected)
            {
                gatt.DiscoverServices();
                m_connectionState = ConnectionState.TransferFromPeripheralCredits;
            }
            else if (newState == ProfileState.Disconnected)
            {
                // Resetting the shared index makes a later connection start again from the first
                // command.
                m_resultListener.Disconnected();
                index = 0;
            }
            System.Console.WriteLine("gatt status:" + newState.ToString());
            base.OnConnectionStateChange(gatt, status, newState);
        }

        /// <summary>
        /// Disarms and drops the timer on its first tick, then reports a failure only if the link
        /// is down at that moment.
        /// </summary>
        private void ConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            connectionTimeOut.Enabled = false;
            connectionTimeOut.Stop();
            connectionTimeOut = null;

            //failed to connect in time
            if (m_currentState == ProfileState.Disconnected)
            {
                m_resultListener.Failure("Disconnected before it could program the logger, please try again?");
            }
        }

        /// <summary>
        /// this just sets up the characteristic notifications after credit/services have been found
        /// </summary>
        /// <param name="gatt"></param>
        /// <param name="descriptor"></param>
        /// <param name="status"></param>
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            System.Console.WriteLine("Received Descriptor write; connection state is " + m_connectionState.ToString());

            // The early return stops one descriptor write from running both steps. Without it, the
            // state just set would match the next test, and the credit write would start before
            // the data descriptor write had completed.
            if(m_connectionState == ConnectionState.TransferFromPeripheralCredits) {
                m_connectionState = ConnectionState.TransferFromPeripheralData;
                HandleConnectionStates(gatt);
                base.OnDescriptorWrite(gatt, descriptor, status);
                return;
            }
            if(m_connectionState == ConnectionState.TransferFromPeripheralData) {
                m_connectionState = ConnectionState.WriteToPeripheralCredits;
                HandleConnectionStates(gatt);
            }
            base.OnDescriptorWrite(gatt, descriptor, status);
        }

        /// <summary>
        /// Performs the action for the current m_connectionState. The write states start a BLE
        /// write whose completion callback moves the state on. The end states close the link, reset
        /// index and m_CurrentCommand, and notify the listener. An exception closes the link and
        /// reports which command was being processed.
        /// </summary>
        private void HandleConnectionStates(BluetoothGatt gatt)
        {
             try
             {
                 switch (m_connectionState)
                 {
                     case ConnectionState.TransferFromPeripheralCredits:
                         SetUpTransferCreditsFromPeripheral(gatt);
                         break;
                     case ConnectionState.TransferFromPeripheralData:
                         SetUpTransferDataFromPeripheral(gatt);
                         break;
                     case ConnectionState.WriteToPeripheralCredits:
                         SetUpWriteCredits(gatt);
                         break;
                     case ConnectionState.WriteToPeripheralData:
                         WriteData(gatt);
                         break;
                     case ConnectionState.CreditToReadData:
                         // Second credit write of the cycle; its completion moves the state to
                         // WriteToPeripheralData.
                         SetUpWriteCredits(gatt);
                         break;
                     case ConnectionState.Disconnect:
                         gatt.Disconnect();
                         gatt.Close();
                         // LoggerInfoArray must hold a logger-info reply by now; it is filled when
                         // the third command in the list is answered.
                         var LoggerInfo = PopulateLoggerInfo(LoggerInfoArray);
                         System.Console.WriteLine("Logger info : " + LoggerInfo);
                         m_resultListener.LoggerMessage(LoggerInfo);
                         m_resultListener.Success();
                         m_resultListener.SendSerialNumberToActivity(serialnumber);
                         index = 0;
                         m_CurrentCommand = m_Commands[0];
                        
                        break;
                     case ConnectionState.Error:
                         gatt.Disconnect();
                         gatt.Close();
                         // The command text is read before index is reset, so the message names
                         // the command that failed.
                         var currentCommand = Constants.GetCommandText(m_Commands[index]);
                         index = 0;
                         m_CurrentCommand = m_Commands[0];
                         m_resultListener.Failure("Failed to send " + currentCommand + " to the IR Comms");
                         break;
                     case ConnectionState.TimeoutError:
                         gatt.Disconnect();
                         gatt.Close();
                         var currentCommand2 = Constants.GetCommandText(m_Commands[index]);
                         index = 0;
                         m_CurrentCommand = m_Commands[0];
                         m_resultListener.Failure("Timed out while waiting to receive a response to " + currentCommand2);
                         break;
                     case ConnectionState.USBTestOnlyRecieved:
                         gatt.Disconnect();
                         gatt.Close();
                         var LoggerInfo2 = PopulateLoggerInfo(LoggerInfoArray);
                         m_resultListener.MessageView(LoggerInfo2);
                         m_resultListener.SuccessKeepAlive();
                         index = 0;
                         m_CurrentCommand = m_Commands[0];
                         break;
                     case ConnectionState.InvalidLogggerType:
                        gatt.Disconnect();
                         gatt.Close();
                         var currentCommand3 = Constants.GetCommandText(m_Commands[index]);
                         index = 0;
                         m_CurrentCommand = m_Commands[0];
                         m_resultListener.Failure("Failed to send " + currentCommand3 + " to the IR Comms. Logger type was not found");
                         break;
                 }
             }
             catch (Exception e)
             {
                System.Console.WriteLine("Exception:" + e.Message);
                gatt.Disconnect();
                gatt.Close();
                var currentCommand = Constants.GetCommandText(m_Commands[index]);
                index = 0;
                m_resultListener.Failure("Failed to send commands, failed while processing " + currentCommand);
             }
    
        }

        /// <summary>
        /// Formats a reply of at least 16 bytes. Bytes 1 and 2 give the version, so 3 and 7 give
        /// "Version = 3.7". If byte 4 is 2, byte 3 picks a product label from 1 to 5. Bytes 5 to 15
        /// are written as decimal numbers back to back for the MCU ID, so byte values 1 and 23 read
        /// as "123".
        /// </summary>
        private string PopulateLoggerInfo(byte[] LoggerInfoArray)
        {
            string LoggerInfo = "Version = " + LoggerInfoArray[1].ToString() + "." + LoggerInfoArray[2].ToString() + "\r\n";
            if (LoggerInfoArray[4] == 2)
            {
                // A byte 3 outside 1 to 5 adds no product line at all.
                switch (LoggerInfoArray[3])
                {
                    case 1:
                        LoggerInfo = LoggerInfo + "Product: Phocus 3m";
                        break;
                    case 2:
                        LoggerInfo = LoggerInfo + "Product: Enigma 3m FM";
                        break;
                    case 3:
                        LoggerInfo = LoggerInfo + "Product: Enigma 3m AM";
                        break;
                    case 4:
                        LoggerInfo = LoggerInfo + "Product: Enigma 3m HYQ FM";
                        break;
                    case 5:
                        LoggerInfo = LoggerInfo + "Product: Enigma 3m HYQ AM";
                        break;
                }
            }
            else
            {
                // The two bytes are joined without a separator, byte 4 first, so 1 and 3 read as
                // "13".
                LoggerInfo = LoggerInfo + "Cant work out product type...this is what was read: " + LoggerInfoArray[4].ToString() + LoggerInfoArray[3].ToString();
            }
            LoggerInfo = LoggerInfo + "\r\nMCU ID: ";
            for (var index = 5; index < 16; ++index)
                LoggerInfo += LoggerInfoArray[index].ToString();
            LoggerInfo = LoggerInfo + "\r\nSerial number: " + serialnumber;

            return LoggerInfo;
        }

        /// <summary>
        /// Writes the current command to the data characteristic. Indices 7 to 14, the eight
        /// script-write slots, each get the next file-command part; every other command is built
        /// with FileCommand.None.
        /// </summary>
        private void WriteData(BluetoothGatt gatt)
        {
            var fileCommand = CommandBuilder.FileCommand.None;
            try
            {
                var service = gatt.GetService(Constants.SERVICE_UUID);
                var indicationCharacteristic = service.GetCharacteristic(Constants.DATA_CHARACTERISTIC);
                gatt.SetCharacteristicNotification(indicationCharacteristic, true);

               

                if(index == 7)
                {
                    fileCommand = CommandBuilder.FileCommand.PreReg;
             
                }
                else if(index == 8)
                {
                    fileCommand = CommandBuilder.FileCommand.Emptypacket0;
                }
                else if (index == 9)
                {
                    fileCommand = CommandBuilder.FileCommand.PostReg;
                }
                else if (index == 10)
                {
                    fileCommand = CommandBuilder.FileCommand.EmptyPacket1;
                }
                else if (index == 11)
                {
                    fileCommand = CommandBuilder.FileCommand.Shutdown;
                }
                else if (index == 12)
                {
                    fileCommand = CommandBuilder.FileCommand.EmptyPacket2;
                }
                else if (index == 13)
                {
                    fileCommand = CommandBuilder.FileCommand.CarriageReturn;
                }
                else if (index == 14)
                {
                    fileCommand = CommandBuilder.FileCommand.EmptyPacket3;
                }


                // The user-config write depends on the logger type, so when no type is known the
                // session ends through InvalidLogggerType instead of sending it.
                if (m_CurrentCommand == Constants.COM_COMMAND_USER_CONFIG_WRITE)
                {
                    if (CurrentLoggerType == LoggerType.none)
                    {
                        m_connectionState = ConnectionState.InvalidLogggerType;
                        HandleConnectionStates(gatt);
                        return;
                    }
                }

                var command = CommandBuilder.BuildUpCommand(m_CurrentCommand, m_modelData, fileCommand, CurrentLoggerType);
                m_resultListener.MessageView("Sending " + Constants.GetCommandText(m_CurrentCommand));
                indicationCharacteristic.SetValue(command);
               
                System.Console.WriteLine("Write data");
              
                gatt.WriteCharacteristic(indicationCharacteristic);
                // Blocks the callback thread for 200 ms after queuing the write; the completion
                // arrives later in OnCharacteristicWrite.
                Thread.Sleep(200);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a single credit byte of 1 to the data-credit characteristic. It runs twice per
        /// command, first from WriteToPeripheralCredits and then from CreditToReadData, and each
        /// completion moves the state on in OnCharacteristicWrite.
        /// </summary>
        private void SetUpWriteCredits(BluetoothGatt gatt)
        {
            var service = gatt.GetService(Constants.SERVICE_UUID);
            var indicationCharacteristic = service.GetCharacteristic(Constants.DATA_CREDIT_CHARACTERISTIC);
            gatt.SetCharacteristicNotification(indicationCharacteristic, true);

            int credits = 1;

            byte[] value = new byte[1];
            value[0] = (byte)(credits & 0xFF);
            indicationCharacteristic.SetValue(value);
            gatt.WriteCharacteristic(indicationCharacteristic);
            System.Console.WriteLine("Write credit");
        }

        /// <summary>
        /// Enables notifications on the data characteristic by writing the standard client
        /// configuration descriptor. The completion in OnDescriptorWrite then moves on to the
        /// credit writes.
        /// </summary>
        private void SetUpTransferDataFromPeripheral(BluetoothGatt gatt)
        {
            System.Console.WriteLine("Send notification value for data transfer");
            var service = gatt.GetService(Constants.SERVICE_UUID);
            var indicationCharacteristic = service.GetCharacteristic(Constants.UART_TX_UUID);
            gatt.SetCharacteristicNotification(indicationCharacteristic, true);

            indicationCharacteristic.WriteType = GattWriteType.Default;

            BluetoothGattDescriptor descriptor =
                indicationCharacteristic.GetDescriptor(Constants.CLIENT_CHARACTERISTIC_CONFIG_UUID);
            
            // The platform value is copied into a byte array because SetValue takes an array.
            IList<byte> val = BluetoothGattDescriptor.EnableNotificationValue;

            byte[] valr = new byte[val.Count];
            val.CopyTo(valr, 0);
            descriptor.SetValue(valr);
            gatt.WriteDescriptor(descriptor);
        }

        /// <summary>
        /// First setup step: enables indications, not notifications, on the credit characteristic
        /// through its client configuration descriptor.
        /// </summary>
        private void SetUpTransferCreditsFromPeripheral(BluetoothGatt gatt)
        {
            System.Console.WriteLine("Send indication value for data credit transfer");
            var service = gatt.GetService(Constants.SERVICE_UUID);
            var indicationCharacteristic = service.GetCharacteristic(Constants.UART_TX_CREDITS_UUID);
            gatt.SetCharacteristicNotification(indicationCharacteristic, true);

            indicationCharacteristic.WriteType = GattWriteType.Default;

            BluetoothGattDescriptor descriptor = indicationCharacteristic.GetDescriptor(Constants.CLIENT_CHARACTERISTIC_CONFIG_UUID);
            
            IList<byte> val  = BluetoothGattDescriptor.EnableIndicationValue;

            byte[] valr = new byte[val.Count];
            val.CopyTo(valr, 0);
            descriptor.SetValue(valr);
            gatt.WriteDescriptor(descriptor);
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);
            m_connectionState = ConnectionState.TransferFromPeripheralCredits;
            HandleConnectionStates(gatt);
        }

        /// <summary>
        /// Handles the logger's reply. In AwaitingResponse the first byte is compared with the
        /// command sent. The command with RECEIVEDBYTE OR'd in, or the bare command, counts as
        /// success and moves to the next command; 103 becomes TimeoutError and any other byte
        /// becomes Error. Exceptions thrown here are caught and dropped.
        /// </summary>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            try
            {
                System.Console.WriteLine("recieved characteristic changed event");
                System.Console.WriteLine(characteristic.GetValue()[0]);
                System.Console.WriteLine(m_connectionState);
                if(m_connectionState == ConnectionState.AwaitingResponse)
                {
                    var data = characteristic.GetValue();
                    System.Console.WriteLine(characteristic.GetValue()[0]);

                    // index, not m_CurrentCommand, selects the expected command; GotoNextCommand
                    // keeps the two in step.
                    byte command = m_Commands[index];
                    var responseBytes = characteristic.GetValue()[0];
                    System.Console.WriteLine(responseBytes);
                    byte target = (byte)(command | Constants.RECEIVEDBYTE);

                    if (target == responseBytes)
                    {
                        if(command == Constants.COM_COMMAND_LOGGER_INFO)
                        {
                            var num1 = data[3];
                            var num2 = data[4];
                            // Byte 3 is only read when byte 4 is 2; otherwise CurrentLoggerType
                            // keeps whatever value it already held.
                            if(num2 == 2)
                            {
                                if (num1 == 1)
                                {
                                    CurrentLoggerType = LoggerType.phocus;
                                }
                                else if (num1 == 2 || num1 == 3)
                                {
                                    CurrentLoggerType = LoggerType.enigma;
                                }
                                else if (num1 == 4 || num1 == 5)
                                {
                                    CurrentLoggerType = LoggerType.enigmaHyq;
                                }
                                else
                                {
                                    CurrentLoggerType = LoggerType.none;
                                }
                            }
                            LoggerInfoArray = data;
                        }

                        if(command == Constants.COM_COMMAND_KEEP_ALIVE)
                        {
                            // Bytes 3, 2 and 1 become two hex digits each, in that order: 0x0A,
                            // 0x34 and 0x12 give "0A3412".
                            serialnumber = data[3].ToString("X2") + data[2].ToString("X2") + data[1].ToString("X2");
                        }

                        m_connectionState = ConnectionState.WriteToPeripheralCredits;
                      
                        GotoNextCommand();
                       
                    }
                    else if (responseBytes == command)
                    {
                        GotoNextCommand();
                    }
                    else if (responseBytes == 103)
                    {
                        m_connectionState = ConnectionState.TimeoutError;
                    } else {
                        m_connectionState = ConnectionState.Error;
                    }
                    HandleConnectionStates(gatt);
                }
                else if (m_connectionState == ConnectionState.TimeoutError)
                {
                  
                    HandleConnectionStates(gatt);
                }
                base.OnCharacteristicChanged(gatt, characteristic);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Advances to the next command and sets WriteToPeripheralCredits, so
        /// HandleConnectionStates starts its credit writes. After the last entry, index 18, the
        /// index wraps to 0 and the state becomes Disconnect, which closes the link and reports
        /// success.
        /// </summary>
        private void GotoNextCommand()
        {
            m_connectionState = ConnectionState.WriteToPeripheralCredits;
            index++;
            if (index > 18)
            {
                index = 0;
                m_CurrentCommand = m_Commands[0];
                m_connectionState = ConnectionState.Disconnect;
            }
            else
            {
                m_CurrentCommand = m_Commands[index];
            }

          
        }

        /// <summary>
        /// Moves the write cycle on: first credit write, second credit write, command write, then
        /// AwaitingResponse. A write that completes while already in AwaitingResponse closes the
        /// link without notifying the listener.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            var data = characteristic.GetValue();

            if  (m_connectionState == ConnectionState.WriteToPeripheralCredits)
            {
                m_connectionState = ConnectionState.CreditToReadData;
                System.Console.WriteLine("credit written: " +  data[0].ToString());
                base.OnCharacteristicWrite(gatt, characteristic, status);
                
                HandleConnectionStates(gatt);
                return;
            }

            if (m_connectionState == ConnectionState.WriteToPeripheralData)
            {
                m_connectionState = ConnectionState.AwaitingResponse;
                
                base.OnCharacteristicWrite(gatt, characteristic, status);
                HandleConnectionStates(gatt);
                return;
            }

            if (m_connectionState == ConnectionState.CreditToReadData)
            {
                m_connectionState = ConnectionState.WriteToPeripheralData;
                base.OnCharacteristicWrite(gatt, characteristic, status);
                HandleConnectionStates(gatt);
                return;
            }
            if (m_connectionState == ConnectionState.AwaitingResponse)
            {
                gatt.Disconnect();
                gatt.Close();
                return;
            }
        }

        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
        }

        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorRead(gatt, descriptor, status);
        }

        public override void OnPhyRead(BluetoothGatt gatt, [GeneratedEnum] Android.Bluetooth.LE.ScanSettingsPhy txPhy, [GeneratedEnum] Android.Bluetooth.LE.ScanSettingsPhy rxPhy, [GeneratedEnum] GattStatus status)
        {
            base.OnPhyRead(gatt, txPhy, rxPhy, status);
        }

        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            base.OnMtuChanged(gatt, mtu, status);
        }
        #endregion

        /// <summary>
        /// Events a GATT session reports: progress text, the final logger summary, the serial
        /// number, success or failure, and disconnection.
        /// </summary>
        public interface IGattCallbackListener
        {
            void Success();
            void Failure(string ErrorMessage);
            void MessageView(string Message);
            void LoggerMessage(string Message);
            void SendSerialNumberToActivity(string serialNumber);
            void SuccessKeepAlive();
            void Disconnected();
        }
    }
}
