// Stand-in for the N2 library: src imports the namespace and takes nothing from it.
namespace N2
{
}
