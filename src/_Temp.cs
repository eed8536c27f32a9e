// TEMPORARY placeholders so the compiler reaches method bodies; each is replaced by the real class.
namespace pelneza.WindowS { class _T1 {} }
namespace pelneza.Net_Modle { class _T2 {} }
namespace pelneza.CommonClass { class _T3 {} }
namespace pelneza { public class TransferFileInfo {} }
namespace pelneza.Views { public class MainWindow : Avalonia.Controls.Window {} }
