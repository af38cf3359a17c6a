using HslCommunication.Profinet.Omron;
using HslCommunication;
namespace DataCollection
{
}
