using System;
using System.ComponentModel;
using System.Diagnostics;

namespace PrideTo.IPRecord.Main.ViewModels
{
	/// <summary>
	/// Orders view models by DisplayName with the current culture; it dereferences both arguments,
	/// so null entries cannot be sorted with it.
	/// </summary>
	internal class ServerClientBaseVMComparer : System.Collections.Generic.IComparer<ServerClientBaseVM>
	{
		#region IComparer<ServerClientBaseVM> Members
		public int Compare(ServerClientBaseVM x, ServerClientBaseVM y)
		{
			return string.Compare(x.DisplayName, y.DisplayName);
		}
		#endregion
	}


	/// <summary>
	/// Base class for ViewModel classes
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
	{
		protected bool disposed = false;

		protected ViewModelBase()
		{
			// Hit testing starts enabled so a new item reacts to the mouse until something turns
			// it off.
			this.IsHitTestVisible = true;
		}

		protected JournalList JournalList = JournalList.Instance;


#region Debugging Aides
		/// <summary>
		/// Warns the developer if this object does not have
		/// a public property with the specified name. This 
		/// method does not exist in a Release build.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName)
		{
			// Verify that the property name matches a real, 
			// public, instance property on this object.
			if(TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				string msg = "Invalid property name: " + propertyName;

				// Only throws when a derived class overrides the flag; by default a bad name is
				// checked and then ignored.
				if(this.ThrowOnInvalidPropertyName)
					throw new Exception(msg);
			}
		}

		/// <summary>
		/// Returns whether an exception is thrown when an invalid property
		/// name is passed to the VerifyPropertyName method.
		/// The default value is false.
		/// </summary>
		protected virtual bool ThrowOnInvalidPropertyName
		{ get; private set; }
#endregion // Debugging Aides
#region Common Properties

		private bool isSelected;
		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				// Setters raise PropertyChanged only on a real change, so bindings are not
				// refreshed for repeated writes.
				if(value != this.isSelected)
				{
					this.isSelected = value;
					this.OnPropertyChanged("IsSelected");
				}
			}
		}

		private bool isExpanded = false;
		public bool IsExpanded
		{
			get { return this.isExpanded; }
			set
			{
				if(value != this.isExpanded)
				{
					this.isExpanded = value;
					this.OnPropertyChanged("IsExpanded");
				}
			}
		}

		private bool _isHitTestVisible;

		public bool IsHitTestVisible
		{
			get
			{
				return _isHitTestVisible;
			}
			set
			{
				if(value != _isHitTestVisible)
				{
					_isHitTestVisible = value;
					OnPropertyChanged("IsHitTestVisible");
				}
			}
		}

		#endregion // Common Properties

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChanged event.
		/// <param name = "propertyName">The name of the property that has changed.</param>
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The check runs only in DEBUG builds; in Release the call is removed by the
			// Conditional attribute.
			this.VerifyPropertyName(propertyName);
			// Copying the delegate first keeps a handler removed on another thread from causing a
			// null call between the check and the invoke.
			var handler = PropertyChanged;
			if(handler != null)
			{
				// Get the event arguments that will carry the property name.
				var args = new PropertyChangedEventArgs(propertyName);
				handler(this, args);
			}
		}
		#endregion

		#region IDisposable Members

		protected virtual void OnDispose(bool disposing)
		{
			Log.Debug("param disposing=" + disposing);

			// Dispose and the finalizer both land here; the flag makes later calls see the object
			// as already disposed.
			if(!disposed)
			{
				disposed = true;
			}
		}

		public void Dispose()
		{
			OnDispose(true);
			// After an explicit Dispose the finalizer is skipped, so OnDispose runs once with true
			// rather than again with false.
			GC.SuppressFinalize(this);
		}

		~ViewModelBase()
		{
			OnDispose(false);
		}


		#endregion
	}

}
