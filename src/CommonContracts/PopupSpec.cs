/*
 * Popup window settings that default to 800 by 600 with an empty title and both the minimize and
 * maximize boxes on; OverrideSize starts false.
 */
namespace CommonContracts {
    internal class PopupSpec {
        public int Width { get; set; } = 800;
        public int Height { get; set; } = 600;
        public bool OverrideSize { get; set; }
        public string Title { get; set; } = string.Empty;
        public bool MinimizeBox { get; set; } = true;
        public bool MaximizeBox { get; set; } = true;
    }
}
