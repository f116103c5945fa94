/*
 * Gives marshallers and connectors one shared InterfaceBroker through the Tbsi property.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	public class InterfaceBrokers:IInterfaceBrokers
	{
	    public InterfaceBrokers()
		{
			Tbsi = new InterfaceBroker();
		}

		public InterfaceBroker Tbsi{get;}
	}
}
