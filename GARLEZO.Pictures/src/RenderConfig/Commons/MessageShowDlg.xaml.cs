/*
 * HandleCategory picks the set of buttons this message dialog shows. The alias members share
 * values with the base members, so Exception and Error show OK, Node shows continue/cancel, and
 * Param shows auto-change/manual/continue. On load, up to nine entries of MessageList, which must
 * be set beforehand, become text lines and the buttons are built. Each button handler sets Result
 * and DialogResult, which closes a dialog opened with ShowDialog. Result stays Cancel if the
 * window closes in some other way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace GARLEZO.RenderConfig.Commons
{

	public enum MessageShowCategory
	{
		/// <summary>
		/// 仅显示消息，关闭
		/// </summary>
		OnlyOK,
		/// <summary>
		/// 跳转到某功能
		/// </summary>
		GotoChange,
		/// <summary>
		/// 自动修改、手动修改、继续
		/// </summary>
		AutoChangeAndPeopleChangeAndContinue,
		/// <summary>
		/// 继续、取消
		/// </summary>
		ContinueAndCancel,
		/// <summary>
		/// 异常、错误提示：仅显示消息，关闭
		/// </summary>
		Exception = OnlyOK,
		/// <summary>
		/// Aliases equal their base members, so the switch cases on the base members also handle
		/// them.
		/// </summary>
		Error = OnlyOK,
		/// <summary>
		/// 节点异常、空层提示：继续、取消
		/// </summary>
		Node = ContinueAndCancel,
		/// <summary>
		/// 参数异常：自动修改、手动修改、继续
		/// </summary>
		Param = AutoChangeAndPeopleChangeAndContinue
	}

	/// <summary>
	/// Sent to the plugin by name (ToString), so every member keeps a value of its own.
	/// </summary>
	public enum MessageResult
	{
		Continue,
		Cancel,
		AutoChange,
		RenderImmediately,
		Import
	}

	/// <summary>
	/// MessageShowDlg.xaml 的交互逻辑
	/// </summary>
	public partial class MessageShowDlg : Window
	{
		List<string> messageList;
		public List<string> MessageList
		{
			get => messageList; set
			{
				messageList = value;
			}
		}

		public MessageShowCategory HandleCategory
		{
			get; set;
		}
		public MessageShowDlg()
		{
			InitializeComponent();
			this.Loaded += MessageShowDlg_Loaded;
		}

		private void MessageShowDlg_Loaded(object sender, RoutedEventArgs e)
		{
			// Only the first nine messages are shown; the rest are not displayed.
			foreach (var item in MessageList.Take(9))
			{
				msglist.Children.Add(new TextBlock
				{
					Text = item,
					TextWrapping = TextWrapping.WrapWithOverflow,
					Foreground = Brushes.White,
					TextTrimming = TextTrimming.CharacterEllipsis,
					Margin = new Thickness(10, 4, 10, 4)
				});
			}
			var btnstyle2 = Application.Current.FindResource("BtnStyle2") as Style;
			var btnstyle1 = Application.Current.FindResource("BtnStyle1") as Style;

			switch (HandleCategory)
			{
				case MessageShowCategory.ContinueAndCancel:
					AddButtons(new Handle("继续", ContinueHandler, btnstyle2), new Handle("取消", CancelHandler, btnstyle1));
					break;
				case MessageShowCategory.AutoChangeAndPeopleChangeAndContinue:
					// The manual-change button uses the cancel handler, so it returns Cancel with
					// a false DialogResult.
					AddButtons(new Handle("自动修改", AutoChangeHandler, btnstyle2), new Handle("手动修改", CancelHandler, btnstyle2),
						new Handle("继续提交", ContinueHandler, btnstyle1));
					break;
				case MessageShowCategory.GotoChange:
					AddButtons(new Handle("确定", CancelHandler, btnstyle2));
					break;
				case MessageShowCategory.OnlyOK:
					AddButtons(new Handle("确定", CancelHandler, btnstyle2));
					break;
				// Every named member maps to a case above, so only an out-of-range value lands
				// here and gets no buttons.
				default:
					break;
			}
		}

		public MessageResult Result
		{
			get; private set;
		} = MessageResult.Cancel;

		private void AutoChangeHandler()
		{
			Result = MessageResult.AutoChange;
			this.DialogResult = true;
		}

		private void CancelHandler()
		{
			Result = MessageResult.Cancel;
			this.DialogResult = false;
		}

		private void ContinueHandler()
		{
			Result = MessageResult.Continue;
			this.DialogResult = true;
		}

		class Handle
		{
			public string Content
			{
				get; set;
			}
			public Action Handler
			{
				get; set;
			}
			public Style ButtonStyle
			{
				get; set;
			}
			public Handle(string content, Action handler, Style buttonStyle)
			{
				Content = content;
				Handler = handler;
				ButtonStyle = buttonStyle;
			}
		}

		/// <summary>
		/// Puts a 10-wide spacer before each button and then removes the first child, so spacers
		/// sit only between buttons; two handles give A, spacer, B.
		/// </summary>
		void AddButtons(params Handle[] handles)
		{
			foreach (var s in handles)
			{
				this.handles.Children.Add(new System.Windows.Shapes.Rectangle { Width = 10 });
				var b = new Button { Content = s.Content, Style = s.ButtonStyle };
				// Each foreach iteration has its own variable, so every button calls its own
				// handler.
				b.Click += (ss, ee) => { s.Handler(); };
				this.handles.Children.Add(b);
			}
			if (this.handles.Children.Count > 0)
			{
				this.handles.Children.RemoveAt(0);
			}
		}
	}
}
