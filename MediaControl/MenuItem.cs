using System;

namespace MediaControl
{
    /// <summary>
    /// One context menu entry. Serializable because the list is passed by value from the add-in
    /// to the bootstrap over remoting.
    /// </summary>
    [Serializable]
    public class MenuItem
    {
        public string title;
        /// <summary>
        /// Keep the menu opened when the item is chosen.
        /// </summary>
        public bool keepOpened;
        public MenuHandler menuHandler;
    }
}
