// TEMPORARY placeholders so the compiler reaches method bodies; each is replaced by the real class.
namespace pelneza.Net_Modle { class _T2 {} }
namespace pelneza.CommonClass { class _T3 {} }
namespace pelneza { public class TransferFileInfo {} }
namespace pelneza.Communication { public class NetCommunication { public static NetCommunication netCommunication; public static NetCommunication GetNetCommunication() => null; } }
namespace pelneza.Views { public class MainWindow : Avalonia.Controls.Window {} }
