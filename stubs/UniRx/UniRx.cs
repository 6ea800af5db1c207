// Stand-in for UniRx: src imports the namespace and takes nothing from it (Subscribe comes from namespace System).
namespace UniRx
{
}
