/*
 * A named port holding the nodes it links to. The connection array is serialized and starts empty,
 * so an unlinked port reports zero connections. The name can only be set through the constructor.
 */
using Assets.Code.Math;
using Assets.Code.Utils;

namespace Assets.Code.RedNodes
{
    [System.Serializable]
    public class RedPort {
    	public RedPort() {
    	}

    	public RedPort(string name) {
    		m_Name = name;
    	}

    	[UnityEngine.SerializeField]
    	private RedNode[] m_ConnectedNodes = new RedNode[ 0 ];
    	public int NumOfConnections {
    		get { return m_ConnectedNodes.Length; }
    	}

    	public RedNode GetConnection(int index) {
    		return m_ConnectedNodes[ index ];
    	}

        public RedNode GetRandomConnection(IRandomIdentifierContainer randomIdentifier) {
            return m_ConnectedNodes.GetRandomValue(randomIdentifier);
        }

    	private string m_Name;
    	public string Name {
    		get { return m_Name; }
    	}
    }
}
