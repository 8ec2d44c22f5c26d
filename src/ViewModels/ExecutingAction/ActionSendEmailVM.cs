/*
 * Edits the e-mail-sending settings of an executing action by keeping two copies of each field:
 * the stored value inside the action's EmailSendStruct and an edited New value. Each setter on
 * either side recomputes a per-field edited flag and raises change notifications.
 * IsNotEqualEmailSendStruct combines those flags with the edited state of each attachment view
 * model, and IsNotEqual folds that result in. Load and CancelToCurrent set both sides to the same
 * values so the flags clear, while ToIPR builds the outgoing struct from the New side. Attachment
 * view models come from CreateEmailAttachment and are subscribed through IsNotEqualChanged while
 * they sit in NewAttachmentsVM.
 */
using ContinuousLinq;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction {
    public class ActionSendEmailVM : ExecutingActionBaseVM {

        public ActionSendEmailVM(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated) : base(execaction, server, isServerCreated) {
            // A null struct is rejected here because the Recipient, Subject, Text and Attachments
            // getters below dereference _ipr_execaction.EmailSendStruct without checking it.
            if (execaction.EmailSendStruct == null)
                throw new ArgumentNullException("execaction.EmailSendStruct");

            DescriptionName = "Отправить e-mail";

            // Attachment types offered for adding, in the order Report, ReportDuration, File,
            // Text, ReportGateOpened; ReportDuration is added only when the server capability flag
            // is set, otherwise four types are offered.
            EmailAttachmentTypeToAddList = new ObservableCollection<IPR_EmailAttachmentType>();
            EmailAttachmentTypeToAddList.Add(IPR_EmailAttachmentType.Report);
            if (server.Capabilities.IsExecutingActionEmailAttachmentDuration) {
                EmailAttachmentTypeToAddList.Add(IPR_EmailAttachmentType.ReportDuration);
            }
            EmailAttachmentTypeToAddList.Add(IPR_EmailAttachmentType.File);
            EmailAttachmentTypeToAddList.Add(IPR_EmailAttachmentType.Text);
            EmailAttachmentTypeToAddList.Add(IPR_EmailAttachmentType.ReportGateOpened);
        }

        public ObservableCollection<IPR_EmailAttachmentType> EmailAttachmentTypeToAddList { get; protected set; }


        /// <summary>
        /// True while the stored Recipient differs from NewRecipient; both setters recompute it, so
        /// the flag stays correct whichever side changes.
        /// </summary>
        protected bool _isRecipientEdited = false;
        public string Recipient {
            get {
                return _ipr_execaction.EmailSendStruct.Recipient;
            }
            set {
                if (_ipr_execaction.EmailSendStruct.Recipient == value) return;
                _ipr_execaction.EmailSendStruct.Recipient = value;

                _isRecipientEdited = Recipient != NewRecipient;

                OnPropertyChanged("Recipient");
                OnPropertyChanged("IsNotEqualEmailSendStruct");
                IsNotEqualRefresh();
            }
        }

        protected string _newRecipient = null;
        public string NewRecipient {
            get {
                return _newRecipient;
            }
            set {
                if (_newRecipient == value) return;
                _newRecipient = value;

                _isRecipientEdited = Recipient != NewRecipient;

                OnPropertyChanged("NewRecipient");
                OnPropertyChanged("IsNotEqualEmailSendStruct");
                IsNotEqualRefresh();
            }
        }

        protected bool _isSubjectEdited = false;
        public string Subject {
            get {
                return _ipr_execaction.EmailSendStruct.Subject;
            }
            // Unlike Recipient, this setter is protected; within this class the stored subject is
            // set only by LoadEmailSendStruct.
            protected set {
                if (_ipr_execaction.EmailSendStruct.Subject == value) return;
                _ipr_execaction.EmailSendStruct.Subject = value;

                _isSubjectEdited = Subject != NewSubject;

                OnPropertyChanged("Subject");
                OnPropertyChanged("IsNotEqualEmailSendStruct");
                IsNotEqualRefresh();
            }
        }

        protected string _newSubject = null;
        public string NewSubject {
            get {
                return _newSubject;
            }
            set {
                if (_newSubject == value) return;
                _newSubject = value;

                _isSubjectEdited = Subject != NewSubject;

                OnPropertyChanged("NewSubject");
                OnPropertyChanged("IsNotEqualEmailSendStruct");
                IsNotEqualRefresh();
            }
        }

        protected bool _isTextEdited = false;
        public string Text {
            get {
                return _ipr_execaction.EmailSendStruct.Text;
            }
            protected set {
                if (_ipr_execaction.EmailSendStruct.Text == value) return;
                _ipr_execaction.EmailSendStruct.Text = value;

                // Text uses HelperFunc.EqualStringsNull instead of the plain != used for Recipient
                // and Subject, so this flag follows that helper's rule for null strings.
                _isTextEdited = !HelperFunc.EqualStringsNull(Text, NewText);

                OnPropertyChanged("Text");
                OnPropertyChanged("IsNotEqualEmailSendStruct");
                IsNotEqualRefresh();
            }
        }

        protected string _newText = null;
        public string NewText {
            get {
                return _newText;
            }
            set {
                if (_newText == value) return;
                _newText = value;

                _isTextEdited = !HelperFunc.EqualStringsNull(Text, NewText);

                OnPropertyChanged("NewText");
                OnPropertyChanged("IsNotEqualEmailSendStruct");
                IsNotEqualRefresh();
            }
        }

        protected bool _isAttachmentsEdited = false;
        public List<IPR_EmailAttachment> Attachments {
            get {
                return _ipr_execaction.EmailSendStruct.Attachments;
            }
            protected set {
                if (_ipr_execaction.EmailSendStruct.Attachments == value) return;
                _ipr_execaction.EmailSendStruct.Attachments = value;

                // Replacing the stored list reruns the full comparison against the edited
                // attachment view models.
                _isAttachmentsEdited = IsAttachmentsEdit();

                OnPropertyChanged("Attachments");
                OnPropertyChanged("IsNotEqualEmailSendStruct");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Decides whether the edited attachments differ from the stored list. A null stored list
        /// matches only an empty edited list, e.g. null with zero view models gives false and null
        /// with one gives true; otherwise the stored list is compared through
        /// HelperFunc.ScrambledEquals with the EmailAttachment of each view model.
        /// </summary>
        protected bool IsAttachmentsEdit() {
            if (_ipr_execaction.EmailSendStruct.Attachments == null) {
                return NewAttachmentsVM.Count != 0;
            }
            return !HelperFunc.ScrambledEquals(Attachments, NewAttachmentsVM.Select(avm => {
                return avm.EmailAttachment;
            }).ToList());
        }

        /// <summary>
        /// Edited attachment view models; each item is subscribed to OnIsNotEqualChange through
        /// IsNotEqualChanged for as long as it belongs to this collection.
        /// </summary>
        private ObservableCollection<EmailAttachmentVM> _newAttachmentsVM = new ObservableCollection<EmailAttachmentVM>();
        public ObservableCollection<EmailAttachmentVM> NewAttachmentsVM {
            get {
                return _newAttachmentsVM;
            }
            protected set {
                if (_newAttachmentsVM == value) return;

                // Handlers move from the old items to the new ones, so items of a replaced
                // collection stop reporting changes and the new items start.
                foreach(EmailAttachmentVM av in _newAttachmentsVM) {
                    av.IsNotEqualChanged -= OnIsNotEqualChange;
                }

                _newAttachmentsVM = value;

                foreach (EmailAttachmentVM av in _newAttachmentsVM) {
                    av.IsNotEqualChanged += OnIsNotEqualChange;
                }

                // The collection itself changed, so the attachments flag is recomputed before the
                // property change is announced.
                RefreshNewAttachmentsVM();

                OnPropertyChanged("NewAttachmentsVM");
            }
        }
        /// <summary>
        /// Shared by every path that changes NewAttachmentsVM: recompute the attachments flag, then
        /// notify IsNotEqualEmailSendStruct and refresh the base comparison.
        /// </summary>
        protected void RefreshNewAttachmentsVM() { 
            _isAttachmentsEdited = IsAttachmentsEdit();

            OnPropertyChanged("IsNotEqualEmailSendStruct");
            IsNotEqualRefresh();
        }

        public override bool IsNotEqual {
            get {
                return base.IsNotEqual || IsNotEqualEmailSendStruct;
            }
        }
        /// <summary>
        /// Pending-change test for the e-mail part: true when any of the four field flags is set,
        /// and also when an attachment view model reports its own IsNotEqual even while the list
        /// comparison shows no difference.
        /// </summary>
        public bool IsNotEqualEmailSendStruct {
            get {
                return _isRecipientEdited || _isSubjectEdited || _isTextEdited || _isAttachmentsEdited || CheckNewAttachmentsVMIsNotEqual();
            }
        }
        protected bool CheckNewAttachmentsVMIsNotEqual() {
            // Null entries are skipped; CreateEmailAttachment returns null for an attachment type
            // it does not handle.
            foreach(EmailAttachmentVM av in NewAttachmentsVM) {
                if (av != null && av.IsNotEqual) return true;
            }
            return false;
        }

        /// <summary>
        /// Maps an attachment to the view model class for its Type; an unhandled type yields null
        /// rather than an exception. Only the three report kinds receive server and
        /// isServerCreated.
        /// </summary>
        public static EmailAttachmentVM CreateEmailAttachment(IPR_EmailAttachment emailattach, ServerClientVM server, bool isServerCreated) {
            if (emailattach == null)
                throw new ArgumentNullException("emailattach");
            switch (emailattach.Type) {
                case IPR_EmailAttachmentType.Text:
                    return new EmailAttachmentTextVM(emailattach);
                case IPR_EmailAttachmentType.Report:
                    return new EmailAttachmentReportVM(emailattach, server, isServerCreated);
                case IPR_EmailAttachmentType.File:
                    return new EmailAttachmentFileVM(emailattach);
                case IPR_EmailAttachmentType.ReportDuration:
                    return new EmailAttachmentReportDurationVM(emailattach, server, isServerCreated);
                case IPR_EmailAttachmentType.ReportGateOpened:
                    return new EmailAttachmentReportGateOpenedVM(emailattach, server, isServerCreated);
                default:
                    return null;
            }
        }

        public override void Load(IPR_ExecutingAction execaction) {
            base.Load(execaction);
            // The e-mail fields are touched only when the Thrift isset flag for emailSendStruct is
            // on, so an update without it keeps the current e-mail values.
            if (execaction.__isset.emailSendStruct) {
                LoadEmailSendStruct(execaction.EmailSendStruct);
            }
        }

        public void LoadEmailSendStruct(IPR_EAT_Email emailsendstruct) {

            // The chained assignment sets NewRecipient first and then Recipient, so once both hold
            // the same value the edited flag ends false; Subject and Text follow the same pattern.
            Recipient = NewRecipient = emailsendstruct.Recipient;
            Subject = NewSubject = emailsendstruct.Subject;
            // Text and attachments load only when their isset flags are on; otherwise both sides
            // keep their previous values.
            if(emailsendstruct.__isset.text) {
                Text = NewText = emailsendstruct.Text;
            }

            if(emailsendstruct.__isset.attachments) {
                Attachments = emailsendstruct.Attachments;

                // Each loaded attachment is wrapped with isServerCreated true; the
                // NewAttachmentsVM setter then subscribes the new items and compares them with the
                // Attachments just stored.
                NewAttachmentsVM = new ObservableCollection<EmailAttachmentVM>(emailsendstruct.Attachments.Select(a => CreateEmailAttachment(a, Server, true)));
            }

        }

        /// <summary>
        /// Builds the outgoing action from the New side. Recipient and Subject are always written;
        /// with onlyChanges, Text is written only when it differs from the stored text, and
        /// Attachments only when the list or any attachment has edits, so unchanged fields are left
        /// unassigned.
        /// </summary>
        public override IPR_ExecutingAction ToIPR(bool onlyChanges) {

            IPR_ExecutingAction target = base.ToIPR(onlyChanges);
            target.EmailSendStruct = new IPR_EAT_Email();
            target.EmailSendStruct.Recipient = NewRecipient;
            target.EmailSendStruct.Subject = NewSubject;

            if(!onlyChanges || Text != NewText) {
                target.EmailSendStruct.Text = NewText;
            }

            if (!onlyChanges || IsAttachmentsEdit() || CheckNewAttachmentsVMIsNotEqual()) {
                target.EmailSendStruct.Attachments = NewAttachmentsVM.Select(avm => avm.ToIPR()).ToList();
            }
            return target;
        }
         
        /// <summary>
        /// Discards edits by copying each stored value into its New counterpart and rebuilding the
        /// attachment view models from the stored list, with a null list treated as empty, so the
        /// edited flags clear.
        /// </summary>
        public override void CancelToCurrent() {

            CancelToCurrentBase();
            
            NewRecipient = Recipient;
            NewSubject = Subject;
            NewText = Text;
            // Always a fresh collection, so the NewAttachmentsVM setter unhooks the old items and
            // hooks the rebuilt ones.
            if (_ipr_execaction.EmailSendStruct != null) {
                NewAttachmentsVM = new ObservableCollection<EmailAttachmentVM>((_ipr_execaction.EmailSendStruct.Attachments ?? new List<IPR_EmailAttachment>()).Select(a => CreateEmailAttachment(a, Server, true)));
            }

            OnPropertyChanged("IsNotEqualEmailSendStruct");
            IsNotEqualRefresh();

        }
        
        /// <summary>
        /// Created lazily on first access and reused afterwards; the command parameter is a type
        /// picked from EmailAttachmentTypeToAddList.
        /// </summary>
        private DelegateCommand<IPR_EmailAttachmentType> _addAttachmentCommand = null;
        public ICommand AddAttachmentCommand {
            get {
                if (_addAttachmentCommand == null) {
                    _addAttachmentCommand = new DelegateCommand<IPR_EmailAttachmentType>(AddAttachment);
                }
                return _addAttachmentCommand;
            }
        }
        public void AddAttachment(IPR_EmailAttachmentType type) {
            // A new attachment carries only its type and is marked as not server-created.
            EmailAttachmentVM attach = CreateEmailAttachment(new IPR_EmailAttachment() { Type = type }, Server, false);
            NewAttachmentsVM.Add(attach);
            // Subscribed by hand because adding to the collection does not pass through the
            // NewAttachmentsVM setter.
            attach.IsNotEqualChanged += OnIsNotEqualChange;
            RefreshNewAttachmentsVM();
        }

        private DelegateCommand<EmailAttachmentVM> _confirmRemoveAttachmentCommand = null;
        public ICommand ConfirmRemoveAttachmentCommand {
            get {
                if (_confirmRemoveAttachmentCommand == null) {
                    _confirmRemoveAttachmentCommand = new DelegateCommand<EmailAttachmentVM>(ConfirmRemoveAttachment);
                }
                return _confirmRemoveAttachmentCommand;
            }
        }
        /// <summary>
        /// Shows the attachment's NewFilename in a confirmation window and removes it only when the
        /// result is OK; RemoveAttachmentCommand removes without asking.
        /// </summary>
        public void ConfirmRemoveAttachment(EmailAttachmentVM attach) {
            ConfirmCheckBoxWindow wnd = ConfirmCheckBoxWindow.Show("Внимание вложение " + attach.NewFilename + " будет удалено!",
                "Подтверждение", "", false, false, false);
            if (wnd.Result == MessageBoxResult.OK) {
                RemoveAttachment(attach);
            }
        }

        private DelegateCommand<EmailAttachmentVM> _removeAttachmentCommand = null;
        public ICommand RemoveAttachmentCommand {
            get {
                if (_removeAttachmentCommand == null) {
                    _removeAttachmentCommand = new DelegateCommand<EmailAttachmentVM>(RemoveAttachment);
                }
                return _removeAttachmentCommand;
            }
        }
        public void RemoveAttachment(EmailAttachmentVM attach) {
            // Unsubscribing before removal keeps a removed attachment from raising change
            // notifications on this view model.
            attach.IsNotEqualChanged -= OnIsNotEqualChange;
            NewAttachmentsVM.Remove(attach);
            RefreshNewAttachmentsVM();
        }

    }
}
