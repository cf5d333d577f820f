/*
 * Joins branches. IsFinished is true only once every node linked into this one reports finished,
 * and with no in-connections it is finished at once.
 */
using Assets.Code.RedNodes.Attributes;

namespace Assets.Code.RedNodes {
	[RedNode("#698bcb", RedNodeGraphType.STORY, RedNodeGraphType.BANTER)]
	public class SyncNode : RedNode {
		public override float UpdateNode(float elapsedTime) {
			return elapsedTime;
		}

		public override bool IsFinished() {
			bool isFinished = true;
			for (int i = 0; i < NumOfInConnections; ++i) {
				if (!GetInConnection(i).IsFinished()) {
					isFinished = false;
					break;
				}
			}
			return isFinished;
		}
    }
}
