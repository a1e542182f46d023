using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.ATP.Commons.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell
{
    /// <summary>
    /// The shell's menu beside the layouts. Tools lists every exported tool once, by the display
    /// name of its IControlProperties, and opens the chosen one as ContextViewModel.OpenToolEx
    /// does: the view locator adds the view, the layout service places it. Settings, Send Log
    /// Files and Logger open their dialogs as their other callers do. Each entry is a menu item
    /// that runs its action when clicked, as the layout menu's New Layout does.
    /// </summary>
    public class ToolsMenuItems : MenuItemDataCollection
    {
        private readonly List<Lazy<IControlProperties>> _controlProperties;

        public ToolsMenuItems()
        {
            _controlProperties = ClassFactory.Container.GetExports<IControlProperties>().ToList();
            var tools = new MenuItemData { Text = "Tools" };
            foreach (IControlProperties tool in _controlProperties.Select(properties => properties.Value)
                .GroupBy(properties => properties.ContractName).Select(contract => contract.First()))
            {
                string contractName = tool.ContractName;
                string text = string.IsNullOrEmpty(tool.DisplayName) ? contractName : tool.DisplayName;
                tools.Items.Add(new NewLayoutMenuItem(() => OpenTool(contractName)) { Text = text });
            }
            Items.Add(tools);
            Items.Add(DialogMenuItem("Settings", "SettingsContainerView"));
            Items.Add(DialogMenuItem("Send Log Files", "SendLogFilesView"));
            Items.Add(DialogMenuItem("Logger", "LoggerView"));
        }

        public void OpenTool(string contractName)
        {
            var steps = new List<DefrAction>();
            steps.CreateAddViewSteps(contractName, new List<Context> { new Context() }, _controlProperties,
                ClassFactory.CreateInstance<ILayoutService>(), ClassFactory.CreateInstance<IViewLocator>(), DefrDispatcherPriority.Background);
            DefrActionStateMachineUtils.Execute(DefrActionStateMachine.Create(steps));
        }

        private static MenuItemData DialogMenuItem(string text, string contractName)
        {
            return new NewLayoutMenuItem(() => ClassFactory.CreateInstance<ATModalWindow>(contractName).ShowDialog()) { Text = text };
        }
    }
}
