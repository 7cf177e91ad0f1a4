// Stands in for the UI framework the program is built on: the program's icon in the notification area.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace UIFramework.WinDesk.SystemTray
{
    /// <summary>
    /// The program's icon in the Windows notification area, with a context menu, a click event and
    /// balloon notifications.
    /// </summary>
    public class SystemTrayIcon
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly NotifyIcon _notifyIcon;
        private readonly Icon _icon;
        private readonly Icon _notificationIcon;
        private Action _balloonClicked;

        #endregion

        #region Constructor

        /// <param name="icon">the icon shown in the notification area.</param>
        /// <param name="notificationIcon">the icon shown instead while a notification is up.</param>
        /// <param name="title">the icon's tooltip.</param>
        /// <param name="visible">whether the icon shows at once.</param>
        /// <param name="menuItemActions">the context menu: each entry's text and what choosing it does, in order.</param>
        public SystemTrayIcon(Icon icon, Icon notificationIcon, string title, bool visible, Dictionary<string, EventHandler> menuItemActions)
        {
            _icon = icon;
            _notificationIcon = notificationIcon;

            var menu = new ContextMenu();
            foreach (KeyValuePair<string, EventHandler> menuItemAction in menuItemActions)
            {
                menu.MenuItems.Add(new MenuItem(menuItemAction.Key, menuItemAction.Value));
            }

            // The tooltip text of a notify icon is limited to 63 characters.
            _notifyIcon = new NotifyIcon
            {
                Icon = icon,
                Text = title.Length > 63 ? title.Substring(0, 63) : title,
                ContextMenu = menu,
                Visible = visible
            };
            _notifyIcon.MouseClick += OnMouseClick;
            _notifyIcon.BalloonTipClicked += OnBalloonTipClicked;
            _notifyIcon.BalloonTipClosed += OnBalloonTipEnded;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the icon is clicked with the left mouse button.
        /// </summary>
        public event Action TrayIconClick;

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows a balloon notification at the icon; the icon turns to the notification icon until
        /// the balloon is clicked or closed. The system draws the balloon with the tray icon, so
        /// the image at iconPath is not shown. clicked, when given, runs when this balloon is clicked.
        /// </summary>
        public void PostSystemNotification(string title, string text, string iconPath, Action clicked = null)
        {
            _log.InfoFormat("System notification: {0}", title);

            _balloonClicked = clicked;

            if (_notificationIcon != null)
            {
                _notifyIcon.Icon = _notificationIcon;
            }
            _notifyIcon.ShowBalloonTip(0, title, text, ToolTipIcon.None);
        }

        /// <summary>
        /// Removes the icon from the notification area and releases it.
        /// </summary>
        public void Shutdown()
        {
            _notifyIcon.MouseClick -= OnMouseClick;
            _notifyIcon.BalloonTipClicked -= OnBalloonTipClicked;
            _notifyIcon.BalloonTipClosed -= OnBalloonTipEnded;

            ContextMenu menu = _notifyIcon.ContextMenu;
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            menu?.Dispose();
        }

        #endregion

        #region Private Methods

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            // The right button opens the context menu.
            if (e.Button == MouseButtons.Left)
            {
                TrayIconClick?.Invoke();
            }
        }

        private void OnBalloonTipEnded(object sender, EventArgs e)
        {
            _notifyIcon.Icon = _icon;
        }

        private void OnBalloonTipClicked(object sender, EventArgs e)
        {
            OnBalloonTipEnded(sender, e);
            _balloonClicked?.Invoke();
        }

        #endregion
    }
}
