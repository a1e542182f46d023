#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using MessageBoxResult = Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest.MessageBoxResult;

#endregion

namespace Tellevex.Ralrivik.Commons.Interactivity.UserControls
{
	/// <summary>
	///   Represents a custom MessageBox that can be used as a notification.
	/// </summary>
	[TemplatePart(Name = ElementButton3, Type = typeof (ButtonBase))]
	[TemplatePart(Name = ElementCloseButton, Type = typeof (ButtonBase))]
	[TemplatePart(Name = ElementErrorIcon, Type = typeof (UIElement))]
	[TemplatePart(Name = ElementWarnIcon, Type = typeof (UIElement))]
	[TemplatePart(Name = ElementTitle, Type = typeof (TextBlock))]
	[TemplatePart(Name = ElementContent, Type = typeof (TextBlock))]
	[TemplatePart(Name = ElementButton1, Type = typeof (ButtonBase))]
	[TemplatePart(Name = ElementButton2, Type = typeof (ButtonBase))]
	public class MessageBox : Control
	{
		/// <summary>
		/// These names must match the element names in the control template. Any part may be
		/// missing, since every use of a part is null-checked.
		/// </summary>
		private const string ElementButton1 = "PART_Button1";
		private const string ElementButton2 = "PART_Button2";
		private const string ElementButton3 = "PART_Button3";
		private const string ElementWarnIcon = "PART_WarnIcon";
		private const string ElementErrorIcon = "PART_ErrorIcon";
		private const string ElementCloseButton = "PART_CloseButton";
		private const string ElementTitle = "PART_Title";
		private const string ElementContent = "PART_Content";

		/// <summary>
		///   Message box's button which will be below
		/// </summary>
		private ButtonBase Button_First;

        /// <summary>
        ///   Message box's button which will be mid
        /// </summary>
        private ButtonBase Button_Mid;

        /// <summary>
        ///   Message box's button which will be above
        /// </summary>
        private ButtonBase Button_Last;

        /// <summary>
        ///   Message box's warn icon
        /// </summary>
        private UIElement Icon_Warn;

        /// <summary>
        ///   message's error icon
        /// </summary>
        private UIElement Icon_Error;

        /// <summary>
        ///   user can click close button to close the message box
        /// </summary>
        private ButtonBase Button_Close;

        /// <summary>
        ///   message's title
        /// </summary>
        private TextBlock Title;

        /// <summary>
        ///   message box's content
        /// </summary>
        private TextBlock Content;

        /// <summary>
        ///   Is triggered when button clicked in templated content in action pane to notify underlying system to handle this event.
        /// </summary>
        public event EventHandler<MessageBoxButtonClickEventArgs> MessageBoxButtonClick;

		/// <summary>
		///   Identifies the MessageBoxInfo dependency property.
		/// </summary>
		public static readonly DependencyProperty MessageBoxInfoProperty = DependencyProperty.Register("MessageBoxInfo",
		                                                                                               typeof (MessageBoxEventArgs
		                                                                                                       ),
		                                                                                               typeof (MessageBox),
		                                                                                               new PropertyMetadata(
		                                                                                               	null,
		                                                                                               	OnMessageBoxInfoChanged));

		/// <summary>
		///   Gets or sets the MessageBoxInfo information for MessageBoxBaseViewModel.
		/// </summary>
		public MessageBoxEventArgs MessageBoxInfo
		{
			get { return (MessageBoxEventArgs) GetValue(MessageBoxInfoProperty); }
			set { SetValue(MessageBoxInfoProperty, value); }
		}

		/// <summary>
		///   MessageBoxInfo dependency property changed call back
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OnMessageBoxInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The new value is already stored, so the title and content read through
			// MessageBoxInfo show it. A null new value leaves the current display unchanged.
			var messageBox = d as MessageBox;
			var newInfo = e.NewValue as MessageBoxEventArgs;
			if (messageBox != null)
			{
				messageBox.UpdateMessageInfo(newInfo);
			}
		}

		/// <summary>
		///   Initializes static members of the <see cref="MessageBox"/> class.
		/// </summary>
		static MessageBox()
		{
			// Makes the control look up a style keyed by its own type instead of the Control
			// style. Without that style no template is applied and no parts are found.
			DefaultStyleKeyProperty.OverrideMetadata(typeof (MessageBox), new FrameworkPropertyMetadata(typeof (MessageBox)));
		}

		/// <summary>
		///   Builds the visual tree for the message box when a new template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Detaches the click handlers from the previous template's buttons before the fields
			// are replaced. Otherwise the old buttons would still report results.
			UnRegistEvents();
			Button_First = (ButtonBase) GetTemplateChild(ElementButton1);
			Button_Mid = (ButtonBase) GetTemplateChild(ElementButton2);
			Button_Last = (ButtonBase) GetTemplateChild(ElementButton3);
			Button_Close = (ButtonBase) GetTemplateChild(ElementCloseButton);
			RegisteEvents();
			Icon_Warn = (UIElement) GetTemplateChild(ElementWarnIcon);
			Icon_Error = (UIElement) GetTemplateChild(ElementErrorIcon);
			Title = (TextBlock) GetTemplateChild(ElementTitle);
			Content = (TextBlock)GetTemplateChild(ElementContent);
			// If MessageBoxInfo was set before the template existed, the change callback found no
			// parts. The display is refreshed here once the parts exist.
			if (MessageBoxInfo != null)
			{
				UpdateMessageBoxContent();
				InitializeElementsVisibility();
				SetButtons(MessageBoxInfo.Buttons, MessageBoxInfo.CustomButtonNames);
				SetIconVisibility(MessageBoxInfo.MessageBoxIcon);
			}
		}

		/// <summary>
		///   update the message box's content
		/// </summary>
		private void UpdateMessageBoxContent()
		{
			if (Title != null)
			{
				Title.Text = MessageBoxInfo.Title;
			}
			if (Content != null)
			{
				Content.Text = MessageBoxInfo.Message;
			}
		}

		/// <summary>
		///   update the message box's info
		/// </summary>
		private void UpdateMessageInfo(MessageBoxEventArgs value)
		{
			// A null value hides and clears nothing, so the previous buttons and text stay
			// visible.
			if (value != null)
			{
				UpdateMessageBoxContent();
				InitializeElementsVisibility();
				SetButtons(value.Buttons, value.CustomButtonNames);
				SetIconVisibility(value.MessageBoxIcon);
			}
		}

		/// <summary>
		///   When message box initialized, all its elements will hide
		/// </summary>
		private void InitializeElementsVisibility()
		{
			// Hides everything first, so a layout with fewer buttons does not leave buttons from
			// an earlier layout visible. SetButtons then shows only the buttons it assigns.
			SetElementVisibility(Button_First, false);
			SetElementVisibility(Button_Last, false);
			SetElementVisibility(Button_Mid, false);
			SetElementVisibility(Button_Close, false);
			SetElementVisibility(Icon_Error, false);
			SetElementVisibility(Icon_Warn, false);
		}

		/// <summary>
		///   Registe events for all buttons
		/// </summary>
		private void RegisteEvents()
		{
			if (Button_First != null)
			{
				Button_First.Click += Button_Click;
			}
			if (Button_Mid != null)
			{
				Button_Mid.Click += Button_Click;
			}
			if (Button_Last != null)
			{
				Button_Last.Click += Button_Click;
			}
			if (Button_Close != null)
			{
				Button_Close.Click += Button_Click;
			}
		}

		/// <summary>
		///   UnRegiste events for all buttons
		/// </summary>
		private void UnRegistEvents()
		{
			if (Button_First != null)
			{
				Button_First.Click -= Button_Click;
			}
			if (Button_Mid != null)
			{
				Button_Mid.Click -= Button_Click;
			}
			if (Button_Last != null)
			{
				Button_Last.Click -= Button_Click;
			}
			if (Button_Close != null)
			{
				Button_Close.Click -= Button_Click;
			}
		}

		/// <summary>
		///   When button clicked, call the OnButtonClicked method; and trigger MessageBoxButtonClick evnet
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// The sender must already have a result in _buttonInfos, or the indexer throws
			// KeyNotFoundException. Only buttons given a result are made visible.
			OnButtonClicked(_buttonInfos[sender as ButtonBase]);
		}

		/// <summary>
		///   If button was click, call the InteractionRequest callback delegate function, and trigger
		///   MessageBoxButtonClick event
		/// </summary>
		private void OnButtonClicked(MessageBoxResult result)
		{
			// The request's callback runs before MessageBoxButtonClick is raised, so event
			// subscribers see a result that has already been delivered.
			if (MessageBoxInfo != null && MessageBoxInfo.Callback != null)
			{
				MessageBoxInfo.Callback.Invoke(result);
			}
			EventHandler<MessageBoxButtonClickEventArgs> handler = MessageBoxButtonClick;
			if (handler != null)
			{
				handler(this, new MessageBoxButtonClickEventArgs(result));
			}
		}

		/// <summary>
		///   set message box's icon visibility
		/// </summary>
		private void SetIconVisibility(MessageBoxIcon messageBoxIcon)
		{
			// Any other icon value shows no icon, because both icons were hidden just before.
			switch (messageBoxIcon)
			{
				case MessageBoxIcon.Error:
					if (Icon_Error != null)
					{
						SetElementVisibility(Icon_Error, true);
					}
					break;
				case MessageBoxIcon.Warning:
					if (Icon_Warn != null)
					{
						SetElementVisibility(Icon_Warn, true);
					}
					break;
			}
		}

		/// <summary>
		///   set message box's buttons visibility
		/// </summary>
		private void SetButtons(MessageBoxButtons buttons, IDictionary<MessageBoxResult, string> customButtonNames)
		{
			// The close button maps to the dismissive result, e.g. Cancel for YesNoCancel and No
			// for YesNo. For OK it is hidden but still mapped to OK. An unlisted value leaves
			// every button hidden.
			switch (buttons)
			{
				case MessageBoxButtons.OK:
					UpdateButtonInfo(Button_First, MessageBoxResult.OK, customButtonNames);
					UpdateCloseButton(MessageBoxResult.OK, false);
					break;
				case MessageBoxButtons.OKCancel:
					UpdateButtonInfo(Button_First, MessageBoxResult.OK, customButtonNames);
					UpdateButtonInfo(Button_Mid, MessageBoxResult.Cancel, customButtonNames);
					UpdateCloseButton(MessageBoxResult.Cancel, true);
					break;
				case MessageBoxButtons.AbortRetryIgnore:
					UpdateButtonInfo(Button_First, MessageBoxResult.Abort, customButtonNames);
					UpdateButtonInfo(Button_Mid, MessageBoxResult.Retry, customButtonNames);
					UpdateButtonInfo(Button_Last, MessageBoxResult.Ignore, customButtonNames);
					UpdateCloseButton(MessageBoxResult.Ignore, true);
					break;
				case MessageBoxButtons.YesNoCancel:
					UpdateButtonInfo(Button_First, MessageBoxResult.Yes, customButtonNames);
					UpdateButtonInfo(Button_Mid, MessageBoxResult.No, customButtonNames);
					UpdateButtonInfo(Button_Last, MessageBoxResult.Cancel, customButtonNames);
					UpdateCloseButton(MessageBoxResult.Cancel, true);
					break;
				case MessageBoxButtons.YesNo:
					UpdateButtonInfo(Button_First, MessageBoxResult.Yes, customButtonNames);
					UpdateButtonInfo(Button_Mid, MessageBoxResult.No, customButtonNames);
					UpdateCloseButton(MessageBoxResult.No, true);
					break;
				case MessageBoxButtons.RetryCancel:
					UpdateButtonInfo(Button_First, MessageBoxResult.Retry, customButtonNames);
					UpdateButtonInfo(Button_Mid, MessageBoxResult.Cancel, customButtonNames);
					UpdateCloseButton(MessageBoxResult.Cancel, true);
					break;
			}
		}

		/// <summary>
		///   Update close button information
		/// </summary>
		private void UpdateCloseButton(MessageBoxResult messageBoxResult, bool visibility)
		{
			if (Button_Close != null)
			{
				SetElementVisibility(Button_Close, visibility);
				SetButtonInfo(Button_Close, messageBoxResult);
			}
		}

		/// <summary>
		///   Update button information; set its visibility to true
		///   And show custom button name
		/// </summary>
		private void UpdateButtonInfo(ButtonBase button, MessageBoxResult result,
		                              IDictionary<MessageBoxResult, string> customButtonNames)
		{
			if (button != null)
			{
				SetButtonInfo(button, result);
				button.Content = GetButtonName(result, customButtonNames);
				SetElementVisibility(button, true);
			}
		}

		/// <summary>
		///   Bind the ButtonBase and MessageBoxResult value together, when button clicked, can find the MessageBoxResult value
		///   from ButtonBase
		/// </summary>
		private void SetButtonInfo(ButtonBase button, MessageBoxResult info)
		{
			// Entries are overwritten, never removed, so a hidden button keeps the last result it
			// was given.
			if(_buttonInfos.ContainsKey(button))
			{
				_buttonInfos[button] = info;
			}
			else
			{
				_buttonInfos.Add(button, info);
			}
		}

		/// <summary>
		///   set message box's button and icon visibility
		/// </summary>
		private void SetElementVisibility(UIElement element, bool state)
		{
			if (element != null)
			{
				element.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		///   Store the element and its button info
		/// </summary>
		private readonly IDictionary<ButtonBase, MessageBoxResult> _buttonInfos = new Dictionary<ButtonBase, MessageBoxResult>();

		/// <summary>
		///   Get a specify button's name
		/// </summary>
		/// <param name="result"></param>
		/// <param name="customButtonNames"></param>
		/// <returns></returns>
		private string GetButtonName(MessageBoxResult result, IDictionary<MessageBoxResult, string> customButtonNames)
		{
			// Without a custom name the label is the enum name, e.g. "Retry".
			if (customButtonNames != null && customButtonNames.ContainsKey(result))
			{
				return customButtonNames[result];
			}
			return result.ToString();
		}
	}
}
