/*
 * Edits the serial-port send settings of an executing action: a target device ID, and a data
 * string that mixes plain text with bracketed hex byte packs. Each setting has a current value
 * (DeviceID, DataString) and a pending value (NewDeviceID, NewDataString), and the setters on both
 * sides recompute edited flags that feed IsNotEqual. Load fills both sides from the struct. Each
 * change to the pending data string is parsed to validate it and to set DataStringErrorMessage,
 * and ToIPR parses it again to build the command list it returns. CancelToCurrent copies the
 * current values over the pending ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    using IPRThrift.IPRecordTypes;
    using IPRecord.Main.Helpers;
    using IPRecord.Main.ViewModels.IPRThriftInterfaces;

    public class ActionComPortSendVM : ExecutingActionBaseVM, ILoadToIPRInterface<IPR_ExecutingAction>
    {
        #region private fields

        /// <summary>
        /// The setters on both the current and the pending side recompute _isDeviceIDEdited and
        /// _isDataStringEdited, so each flag is true only while its two sides differ.
        /// IsNotEqualComPortSendStruct reads both flags.
        /// </summary>
        protected bool _isDeviceIDEdited;
        protected string _newDeviceID;
        protected string _dataStringErrorMessage;
        protected string _dataString;
        protected bool _isDataStringEdited;
        protected string _newDataString;
        #endregion

        #region ctor, init

        /// <summary>
        /// Both start as weak references to null. Setting DeviceID or NewDeviceID replaces them
        /// with a new reference to the looked-up device. A weak reference does not keep that device
        /// object alive.
        /// </summary>
        WeakReference _device = new WeakReference(null);
        WeakReference _newDevice = new WeakReference(null);

        public ActionComPortSendVM(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
            : base(execaction, server, isServerCreated)
        {
            // DeviceID and DataList read _ipr_execaction.ComPortSendStruct without a null check.
            // This guard refuses an action whose ComPortSendStruct is null.
            if (execaction.ComPortSendStruct == null)
                throw new ArgumentNullException(nameof(execaction.ComPortSendStruct));

            DescriptionName = "Отправка данных в COM порт";
        }
        #endregion

        #region public properties
        /// <summary>
        /// The action counts as erroneous only while the last parse of the pending data string
        /// failed, because a successful parse resets the message to empty.
        /// </summary>
        public override bool IsError => IsDataStringErrorMessage;
        public WeakReference Device
        {
            get { return _device; }
            set
            {
                _device = value;
                OnPropertyChanged(nameof(Device));
            }
        }
        public WeakReference NewDevice
        {
            get { return _newDevice; }
            set
            {
                _newDevice = value;
                OnPropertyChanged(nameof(NewDevice));
            }
        }

        public string DeviceID
        {
            get { return _ipr_execaction.ComPortSendStruct.DeviceID; }
            protected set
            {
                // The device lookup runs before the equality check, so Device is refreshed on
                // every assignment, even when the ID is unchanged.
                Device = new WeakReference(Server.GetExecutingDeviceByID(value));
                if (_ipr_execaction.ComPortSendStruct.DeviceID == value)
                    return;

                _ipr_execaction.ComPortSendStruct.DeviceID = value;
                // NewDeviceID makes the same comparison, so setting either side to match the other
                // clears the flag.
                _isDeviceIDEdited = DeviceID != NewDeviceID;
                OnPropertyChanged(nameof(DeviceID));
                OnPropertyChanged(nameof(IsNotEqualComPortSendStruct));
                IsNotEqualRefresh();
            }
        }
        public string NewDeviceID
        {
            get { return _newDeviceID; }
            set
            {
                NewDevice = new WeakReference(Server.GetExecutingDeviceByID(value));

                if (_newDeviceID == value)
                    return;

                _newDeviceID = value;
                _isDeviceIDEdited = DeviceID != NewDeviceID;
                OnPropertyChanged(nameof(NewDeviceID));
                OnPropertyChanged(nameof(IsNotEqualComPortSendStruct));
                IsNotEqualRefresh();
            }
        }
        public string DataStringErrorMessage
        {
            get { return _dataStringErrorMessage; }
            protected set
            {
                // Also notifies IsDataStringErrorMessage, because that flag is derived from this
                // text. Null and empty both mean no error.
                if (_dataStringErrorMessage == value)
                    return;

                _dataStringErrorMessage = value;
                OnPropertyChanged(nameof(DataStringErrorMessage));
                OnPropertyChanged(nameof(IsDataStringErrorMessage));
                IsNotEqualRefresh();
            }
        }
        public bool IsDataStringErrorMessage
        {
            get { return (string.IsNullOrEmpty(_dataStringErrorMessage) == false); }
        }
        public string DataString
        {
            get { return _dataString; }
            protected set
            {
                if (_dataString == value)
                    return;

                _dataString = value;
                // The comparison is on raw text, so strings that parse to the same commands but
                // are spelled differently, such as "[0A]" and "[0a]", still count as edited.
                _isDataStringEdited = NewDataString != DataString;
                OnPropertyChanged(nameof(DataString));
                OnPropertyChanged(nameof(IsNotEqualComPortSendStruct));
                IsNotEqualRefresh();
            }
        }
        public string NewDataString
        {
            get { return _newDataString; }
            set
            {
                if (_newDataString == value)
                    return;

                _newDataString = value;
                // The parse result is discarded here. The call only validates the text and updates
                // DataStringErrorMessage, and it runs before the flag and notifications so
                // listeners see the new error state. ToIPR parses again when it needs the list.
                ParseNewDataString(value);
                _isDataStringEdited = NewDataString != DataString;
                OnPropertyChanged(nameof(NewDataString));
                OnPropertyChanged(nameof(IsNotEqualComPortSendStruct));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Converts the accumulated segment to bytes: hex-decoded for a byte pack, or encoded with
        /// code page 1251 (Windows Cyrillic) for text. It appends the bytes as one command and
        /// empties the accumulator through the ref parameter. A command is added even when the
        /// segment is empty.
        /// </summary>
        void AddInList(ref List<IPR_ComPortCommand> result, IPR_ComPortCommandType type, ref string str)
        {
            byte[] ba;
            if (type == IPR_ComPortCommandType.Bytepack)
                ba = str.HexStringToByteArray();
            else //IPR_ComPortCommandType.Text
                ba = Encoding.GetEncoding(1251)?.GetBytes(str);

            result.Add(new IPR_ComPortCommand() { Type = type, Data = ba });
            str = "";
        }
        /// <summary>
        /// Appends ch and returns true. Inside a byte pack, only a space, a decimal digit or a hex
        /// letter of either case is accepted; any other character returns false and is not
        /// appended. Text mode accepts every character.
        /// </summary>
        protected bool AddCur(char ch, IPR_ComPortCommandType type, ref string cur)
        {
            if (type == IPR_ComPortCommandType.Bytepack)
            {
                if (" 0123456789abcdefABCDEF".Contains(ch) == false)
                    return false;
            }
            cur += ch;

            return true;
        }

        /// <summary>
        /// Splits the text into Text and Bytepack commands. A single '[' opens a byte pack and a
        /// single ']' closes it, while '[[' and ']]' stand for literal brackets in text. Example:
        /// "ab[[c[0A 1B]d" yields Text "ab[c", Bytepack "0A 1B" and Text "d". On a rejected
        /// character, a misplaced ']' or an exception, it sets DataStringErrorMessage and returns
        /// an empty list. On success it clears the message.
        /// </summary>
        protected List<IPR_ComPortCommand> ParseNewDataString(string dataString)
        {
            var result = new List<IPR_ComPortCommand>();

            try
            {
                var currCommandType = IPR_ComPortCommandType.Text;
                string currCommandValue = "";
                char delimBytepackBegin = '[';
                char delimBytepackEnd = ']';

                // prev holds the last character while it may still be the first half of a bracket
                // pair. For example, "[[[0]" reads as a literal '[' followed by an opening '['.
                char prev = '\0';
                bool addCur = false;

                for (int i = 0; i < dataString.Length; i++)
                {
                    // The character after '[' decides what the '[' meant. Another '[' is a
                    // literal. Anything else flushes the pending text, even when it is empty, and
                    // starts a byte pack with this character. Inside a byte pack, a literal '['
                    // fails the hex check and reports an error.
                    if (prev == delimBytepackBegin)
                    {
                        if (dataString[i] == delimBytepackBegin)
                        {
                            if (AddCur(dataString[i], currCommandType, ref currCommandValue) == false)
                            {
                                DataStringErrorMessage = "Недопустимый символ во фрагменте данных (позиция " + i + ")";
                                return new List<IPR_ComPortCommand>();
                            }
                            addCur = true;
                        }
                        else
                        {
                            AddInList(ref result, currCommandType, ref currCommandValue);
                            currCommandType = IPR_ComPortCommandType.Bytepack;
                            if (AddCur(dataString[i], currCommandType, ref currCommandValue) == false)
                            {
                                DataStringErrorMessage = "Недопустимый символ во фрагменте данных (позиция " + i + ")";
                                return new List<IPR_ComPortCommand>();
                            }
                        }
                    }
                    else if (prev == delimBytepackEnd)
                    {
                        // After ']', a second ']' either closes an open byte pack or, in text
                        // mode, is a literal bracket.
                        if (dataString[i] == delimBytepackEnd)
                        {
                            if (currCommandType == IPR_ComPortCommandType.Bytepack)
                            {
                                AddInList(ref result, currCommandType, ref currCommandValue);
                                currCommandType = IPR_ComPortCommandType.Text;
                            }
                            else
                            {
                                addCur = true;
                                if (AddCur(dataString[i], currCommandType, ref currCommandValue) == false)
                                {
                                    DataStringErrorMessage = "Недопустимый символ во фрагменте данных (позиция " + i + ")";
                                    return new List<IPR_ComPortCommand>();
                                }
                            }
                        }
                        else
                        {
                            // Any other character after ']' is valid only when that ']' closed a
                            // byte pack. The pack is flushed and text resumes with this character.
                            // If the character is '[', it is not appended but left in prev so it
                            // can open the next pack.
                            if (currCommandType != IPR_ComPortCommandType.Bytepack)
                            {
                                DataStringErrorMessage = "Недопустимое использование символа ] (позиция " + i + ")";
                                return new List<IPR_ComPortCommand>();
                            }
                            AddInList(ref result, currCommandType, ref currCommandValue);
                            currCommandType = IPR_ComPortCommandType.Text;
                            if (dataString[i] != delimBytepackBegin
                                && AddCur(dataString[i], currCommandType, ref currCommandValue) == false)
                            {
                                DataStringErrorMessage = "Недопустимый символ во фрагменте данных (позиция " + i + ")";
                                return new List<IPR_ComPortCommand>();
                            }
                        }
                    }
                    else if ((dataString[i] != delimBytepackBegin && dataString[i] != delimBytepackEnd)
                        && AddCur(dataString[i], currCommandType, ref currCommandValue) == false)
                    {
                        DataStringErrorMessage = "Недопустимый символ во фрагменте данных (позиция " + i + ")";
                        return new List<IPR_ComPortCommand>();
                    }
                    // After a doubled bracket is consumed, prev is cleared so the second bracket
                    // cannot pair with the next character.
                    if (addCur)
                    {
                        prev = '\0';
                        addCur = false;
                    }
                    else
                        prev = dataString[i];
                }
                // Emits the final segment in whatever mode the loop ended in, and skips it when
                // nothing was accumulated.
                if (currCommandValue != "")
                    AddInList(ref result, currCommandType, ref currCommandValue);
            }
            catch (Exception)
            {
                DataStringErrorMessage = "Ошибка в формате";
                return new List<IPR_ComPortCommand>();
            }
            DataStringErrorMessage = "";
            return result;
        }

        public List<IPR_ComPortCommand> DataList
        {
            get { return _ipr_execaction.ComPortSendStruct.DataList; }
            protected set
            {
                // This is a reference comparison, so assigning a new list, as
                // LoadComPortSendStruct does, always notifies even when the contents are equal.
                if (_ipr_execaction.ComPortSendStruct.DataList == value)
                    return;

                _ipr_execaction.ComPortSendStruct.DataList = value;
                OnPropertyChanged(nameof(DataList));
                OnPropertyChanged(nameof(IsNotEqualComPortSendStruct));
                IsNotEqualRefresh();
            }
        }

        #endregion

        #region public functions
        public override void Load(IPR_ExecutingAction execaction)
        {
            base.Load(execaction);

            // __isset shows which fields the incoming struct carries. Absent fields leave the
            // current values as they are.
            if (execaction.__isset.comPortSendStruct)
            {
                LoadComPortSendStruct(execaction.ComPortSendStruct);
            }
        }
        public void LoadComPortSendStruct(IPR_EAT_ComPortSendStruct сomPortSendstruct)
        {
            if (сomPortSendstruct.__isset.deviceID)
            {
                // The chained assignment sets NewDeviceID first and then DeviceID, so both sides
                // end up equal and the edited flag is false after loading.
                DeviceID = NewDeviceID = сomPortSendstruct.DeviceID;
            }
            if (сomPortSendstruct.__isset.dataList)
            {
                // The list is copied, so adding to or removing from the incoming struct's list
                // does not change DataList.
                DataList = new List<IPR_ComPortCommand>(сomPortSendstruct.DataList);
                // NewDataString is set first, which parses the regenerated text and refreshes the
                // error message. DataString then takes the same value, which clears
                // _isDataStringEdited.
                DataString = NewDataString = GetDataString(DataList);
            }
        }

        /// <summary>
        /// Doubles every bracket. For example, "a[b]" becomes "a[[b]]", which ParseNewDataString
        /// reads back as the literal text "a[b]".
        /// </summary>
        protected string ShieldDataText(string text)
        {
            // shield '[' and ']' ->  '[[' and ']]'
            text = text.Replace("[", "[[");
            text = text.Replace("]", "]]");

            return text;
        }

        /// <summary>
        /// Rebuilds editable text from a command list, the reverse of the bracket rules in
        /// ParseNewDataString. Byte packs are wrapped in single brackets and text is shielded. The
        /// per-command text comes from IPR_ComPortCommandVM.DataString.
        /// </summary>
        protected string GetDataString(List<IPR_ComPortCommand> datalist)
        {
            StringBuilder result = new StringBuilder();

            foreach (var each in datalist)
            {
                IPR_ComPortCommandVM comPortCommand = new IPR_ComPortCommandVM(each);

                if(comPortCommand.Type == IPR_ComPortCommandType.Bytepack)
                {
                    result.Append(string.Format("[{0}]", comPortCommand.DataString));
                }
                else
                {
                    result.Append(ShieldDataText(comPortCommand.DataString));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// With onlyChanges, only fields that differ are set. Otherwise both are set. DataList is
        /// parsed again from NewDataString, so it reflects the pending text, and that parse also
        /// refreshes DataStringErrorMessage.
        /// </summary>
        public override IPR_ExecutingAction ToIPR(bool onlyChanges)
        {
            var result = base.ToIPR(onlyChanges);

            result.ComPortSendStruct = new IPR_EAT_ComPortSendStruct();

            if (onlyChanges == false || DeviceID != NewDeviceID)
            {
                result.ComPortSendStruct.DeviceID = NewDeviceID;
            }
            if (onlyChanges == false || _isDataStringEdited)
            {
                result.ComPortSendStruct.DataList = ParseNewDataString(NewDataString);
            }

            return result;
        }

        /// <summary>
        /// Assigning the current values to the pending properties runs their setters, which
        /// recompute both edited flags and revalidate the data string.
        /// </summary>
        public override void CancelToCurrent()
        {
            NewDeviceID = DeviceID;
            NewDataString = DataString;
            OnPropertyChanged(nameof(IsNotEqualComPortSendStruct));

            base.CancelToCurrent();
        }

        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualComPortSendStruct;
            }
        }

        public bool IsNotEqualComPortSendStruct
        {
            get
            {
                return _isDeviceIDEdited || _isDataStringEdited;
            }
        }
        #endregion
    }
}
