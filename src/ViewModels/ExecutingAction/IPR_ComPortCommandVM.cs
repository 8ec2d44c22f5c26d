/*
 * Edits a COM port command as a type plus a byte payload, keeping the current values in the
 * wrapped _ipr record and the pending ones in the New fields. The payload is edited as text.
 * Setting NewDataString converts it to NewData according to the pending type: as code page 1251
 * text for ASCI and any other type, or as a hex string for HEX. Parse failures are reported in
 * DataStringErrorMessage. Load fills both sides from a received record, ToIPR builds a full or
 * changes-only record from the pending values, and CancelToCurrent copies the current values back.
 * Every edit recomputes an edited flag and calls IsNotEqualRefresh.
 */
using System.Linq;
using System.Text;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    /// <summary>
    /// Команда для ИУ
    /// </summary>
    public class IPR_ComPortCommandVM : LoadToIPRAbstract<IPR_ComPortCommand>
    {
        #region Поля параметров

        /// <summary>
        /// Each edited flag records whether a pending value differs from the current one in _ipr;
        /// the setters on both sides recompute it.
        /// </summary>
        protected bool _isTypeEdited;
        protected IPR_ComPortCommandType _newType;

        protected bool _isDataEdited;

        protected string _dataString;
        protected bool _isDataStringEdited;
        protected string _newDataString;
        /// <summary>
        /// Starts as an empty array, so SequenceEqual in the Data and NewData setters has a
        /// non-null left side from construction on.
        /// </summary>
        protected byte[] _newData = new byte[0];
        protected string _dataStringErrorMessage;

        #endregion

        public IPR_ComPortCommandVM(IPR_ComPortCommand command)
            : base(command)
        {

        }

        #region СВОЙСТВА

        public IPR_ComPortCommand IPR
        {
            get { return _ipr; }
        }

        public IPR_ComPortCommandType Type
        {
            get { return _ipr.Type; }
            protected set
            {
                if (_ipr.Type == value)
                    return;
                _ipr.Type = value;
                _isTypeEdited = Type != NewType;
                OnPropertyChanged("Type");
                IsNotEqualRefresh();
            }
        }

        public IPR_ComPortCommandType NewType
        {
            get { return _newType; }
            set
            {
                if (_newType == value)
                    return;
                _newType = value;
                _isTypeEdited = Type != NewType;
                OnPropertyChanged("NewType");
                // Changing the type reinterprets the same pending text, so NewData is rebuilt. For
                // example, "41" under ASCI yields the two 1251 bytes 0x34 and 0x31, while under
                // HEX it goes through HelperFunc.HexStringToByteArray.
                if (NewDataString != null)
                    UpdateNewData(NewDataString);
                IsNotEqualRefresh();
            }
        }

        public byte[] Data
        {
            get { return _ipr.Data; }
            protected set
            {
                // This is a reference check only; the content comparison below decides the edited
                // flag.
                if (_ipr.Data == value)
                    return;
                _ipr.Data = value;
                _isDataEdited = !NewData.SequenceEqual(Data);
                OnPropertyChanged("Data");
                IsNotEqualRefresh();
            }
        }

        public byte[] NewData
        {
            get { return _newData; }
            set
            {
                if (_newData == value)
                    return;
                _newData = value;
                _isDataEdited = !NewData.SequenceEqual(Data);
                OnPropertyChanged("NewData");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Decodes the bytes with code page 1251 and doubles each bracket, so the text "[1]" comes
        /// out as "[[1]]".
        /// </summary>
        protected string GetDataText(byte[] data)
        {
            return Encoding.GetEncoding(1251)?.GetString(data).Replace("[", "[[").Replace("]", "]]");    //для корректного отображения
        }

        public string DataString
        {
            get { return _dataString; }
            protected set
            {
                if (_dataString == value)
                    return;
                _dataString = value;
                _isDataStringEdited = NewDataString != DataString;
                OnPropertyChanged("DataString");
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
                // The text is converted before the flag and notifications, so NewData and
                // DataStringErrorMessage are already current when the NewDataString change is
                // announced.
                UpdateNewData(value);
                _isDataStringEdited = NewDataString != DataString;
                OnPropertyChanged("NewDataString");
                IsNotEqualRefresh();
            }
        }

        public void UpdateNewData(string value)
        {
            // The bytes are built by the pending type, not the current one.
            switch (NewType)
            {
                case IPR_ComPortCommandType.ASCI:
                    NewData = Encoding.GetEncoding(1251)?.GetBytes(value);
                    break;
                case IPR_ComPortCommandType.HEX:
                    try
                    {
                        NewData = HelperFunc.HexStringToByteArray(value);
                    }
                    catch (System.Exception ex)
                    {
                        DataStringErrorMessage = "Ошибка в формате. " + ex.Message;
                        return;
                    }
                    break;
                default:
                    NewData = Encoding.GetEncoding(1251)?.GetBytes(value);
                    break;
            }

            // Reached after every successful conversion, which clears any earlier error.
            DataStringErrorMessage = "";
        }

        public string DataStringErrorMessage
        {
            get { return _dataStringErrorMessage; }
            protected set
            {
                if (_dataStringErrorMessage == value)
                    return;
                _dataStringErrorMessage = value;
                OnPropertyChanged("DataStringErrorMessage");
                // IsDataStringErrorMessage is computed from this field, so its change is raised
                // here too.
                OnPropertyChanged("IsDataStringErrorMessage");
                IsNotEqualRefresh();
            }
        }

        public bool IsDataStringErrorMessage
        {
            get { return !string.IsNullOrEmpty(_dataStringErrorMessage); }
        }

        #endregion

        protected string LoadData(IPR_ComPortCommandType type, byte[] data)
        {
            switch (type)
            {
                case IPR_ComPortCommandType.ASCI:
                    return Encoding.GetEncoding(1251)?.GetString(data);
                case IPR_ComPortCommandType.HEX:
                    // BitConverter gives "0A-FF" for the bytes {0x0A, 0xFF}; removing the dashes
                    // yields "0AFF".
                    return System.BitConverter.ToString(data).Replace("-", string.Empty);
                default:
                    return Encoding.GetEncoding(1251)?.GetString(data);
            }
        }

        #region ИНТЕРФЕЙС

        public override void Load(IPR_ComPortCommand ipr)
        {
            // Thrift's __isset flags mark which fields arrived, so a partial record leaves the
            // other side untouched. Type is assigned before NewType, so the type edited flag ends
            // up false.
            if (ipr.__isset.type)
                NewType = Type = ipr.Type;

            if (ipr.__isset.data)
            {
                // A missing byte array becomes empty, so the text conversion and SequenceEqual
                // receive an array.
                if (ipr.Data == null)
                    ipr.Data = new byte[0];
                Data = ipr.Data;
                // DataString is set first. NewDataString's setter then converts the text back into
                // NewData by the pending type and compares it with DataString.
                NewDataString = DataString = LoadData(Type, Data);
            }
        }

        public override IPR_ComPortCommand ToIPR(bool onlyChanges)
        {
            var cp = new IPR_ComPortCommand();

            // With onlyChanges false every field is sent; otherwise only a type or bytes that
            // differ from the current ones are sent.
            if (!onlyChanges || (Type != NewType))
                cp.Type = NewType;
            if (!onlyChanges || _isDataEdited)
                cp.Data = NewData.ToArray();

            return cp;
        }

        public override void CancelToCurrent()
        {
            // NewType is reset first, so the re-parse of DataString on the next line uses the
            // current type.
            NewType = Type;
            NewDataString = DataString;

            // The copied current bytes then replace whatever the re-parse produced. This makes
            // NewData equal to Data and clears the data edited flag.
            if (Data != null)
                NewData = Data.ToArray();

            IsNotEqualRefresh();
        }

        public override bool IsNotEqual
        {
            get { return _isTypeEdited || _isDataEdited; }
        }

        #endregion
    }
}
