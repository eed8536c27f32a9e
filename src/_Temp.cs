// TEMPORARY placeholders so the compiler reaches method bodies; each is replaced by the real class.
namespace pelneza.WindowS { class _T1 {} }
namespace pelneza.CommonClass { class _T3 {} }
