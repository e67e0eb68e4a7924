namespace SelnoVex.Tools.General
{
    // The shared tools namespace that the reader's files import; none of their members come from it.
}
