// TEMPORARY placeholders so the compiler reaches method bodies; each is replaced by the real class.
namespace pelneza.WindowS { class _T1 {} }
namespace pelneza.CommonClass { class _T3 {} }
namespace pelneza.UserController { public class MaskRecangleControl : Avalonia.Controls.UserControl { public class SignMaskRecMoveREsultArgs : System.EventArgs {} } public class ModelMarkControl : Avalonia.Controls.UserControl {} }
