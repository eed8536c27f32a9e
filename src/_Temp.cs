// TEMPORARY placeholders so the compiler reaches method bodies; each is replaced by the real class.
namespace pelneza.CommonClass { class _T3 {} }
