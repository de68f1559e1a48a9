/*
 * Provides command and view-model building blocks for WPF binding. Commands wrap a delegate and
 * run it from Execute. VmBase raises PropertyChanged only when Set sees a real value change, and
 * CanSelectedVM builds on it to raise a separate SelectedChanged event.
 */
using System;
using System.ComponentModel;

namespace GARLEZO.Basic.ViewModels
{
	/// <summary>
	/// 命令 无参
	/// </summary>
	public class SimpleCommand : CommandBasic
	{
		private Action ExecuteAction;

		public SimpleCommand(Action exec)
		{
			ExecuteAction = exec;
		}

		/// <summary>
		/// CanExecute is always true, so this command never disables the control it is bound to.
		/// </summary>
		public override bool CanExecute(object parameter)
		{
			return true;
		}

		public override void Execute(object parameter)
		{
			ExecuteAction();
		}
	}
	public class RelayCommand<TParamter> : CommandBasic
	{
		private Action<TParamter> ExectueAction;

		public RelayCommand(Action<TParamter> exec)
		{
			ExectueAction = exec;
		}

		/// <summary>
		/// A null parameter fails the is test, so the command reports itself disabled for null even
		/// when TParamter is a reference type.
		/// </summary>
		public override bool CanExecute(object parameter)
		{
			return parameter is TParamter;
		}

		public override void Execute(object parameter)
		{
			ExectueAction((TParamter)parameter);
		}

	}

	/// <summary>
	/// viewmodel基类
	/// </summary>
	public class VmBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void Set<T>(ref T prop, T value, [System.Runtime.CompilerServices.CallerMemberName] string propName = null)
		{
			// Two nulls count as equal and raise nothing. A null on one side against a non-null
			// value on the other counts as a change.
			if ((prop != null && !prop.Equals(value)) ||
				(value != null && !value.Equals(prop)))
			{
				prop = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
			}
		}
		public void RefreshProperty(string propName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}
	}
	public class CanSelectedVM : VmBase
	{
		public event EventHandler SelectedChanged;

		bool _IsSelected_private;
		public bool IsSelected
		{
			get
			{
				return _IsSelected_private;
			}
			set
			{
				// Compared before Set overwrites the field, so SelectedChanged fires only on a
				// real flip, and after PropertyChanged.
				var change = _IsSelected_private != value;
				Set(ref _IsSelected_private, value);
				if (change)
					SelectedChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
