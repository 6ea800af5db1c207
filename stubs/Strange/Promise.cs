// Stand-in for StrangeIoC's promise extension: src imports these namespaces and takes nothing from them.
namespace strange.extensions.promise.api
{
}

namespace strange.extensions.promise.impl
{
}
