/*
 * Left and right hands, with explicit integer values 0 and 1.
 */
namespace MIVEREX.Items.Tools {
    public enum Hand : int {
        Left = 0,
        Right = 1
    };
}
