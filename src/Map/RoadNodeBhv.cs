/*
 * Edit-mode road node that keeps one road per outgoing link, with slot i of m_roads belonging to
 * m_nextNodes[i]. In edit mode each Update resyncs the two lists. Links to objects without a road
 * node are cleared and empty links get null road slots. Missing roads are created from this node
 * to the target, existing roads have their ends moved to current positions, and surplus roads are
 * dropped. ResetRoads instead rebuilds every linked road in its default shape.
 */
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map {
    [ExecuteInEditMode]
    public abstract class RoadNodeBhv : MonoBehaviour {
        [SerializeField]
        protected List<GameObject> m_nextNodes = new List<GameObject>();

        [HideInInspector]
        [SerializeField]
        protected List<Road> m_roads = new List<Road>();

        public List<Road> GetRoads() {
            // Copies the list, but the Road objects inside are shared with this node.
            return new List<Road>(m_roads);
        }

        public List<Road> GetRoadsRef() {
            // The live list; Update keeps its slots in step with the links.
            return m_roads;
        }

        public void LinkToNode(RoadNodeBhv otherNode) {
            // Only appends the link; the matching road appears on the next edit-mode Update.
            m_nextNodes.Add(otherNode.gameObject);
        }

        protected virtual void Update() {
            if (EditorApplicationUtils.IN_EDIT_MODE) {
                for (int i = 0; i < m_nextNodes.Count; ++i) {
                    GameObject nextNode = m_nextNodes[i];
                    if (nextNode != null) {
                        if (nextNode.GetComponent<RoadNodeBhv>() == null) {
                            m_nextNodes[i] = null;
                        } else if (m_roads.Count > i) {
                            Road road = m_roads[i];
                            if (road == null || !road.IsValid()) {
                                // A missing or empty road is replaced by a new default one. A
                                // valid one keeps its control points and only has its ends moved.
                                m_roads[i] = new Road(gameObject.transform.position, nextNode.transform.position);
                            } else {
                                road.SetFrom(gameObject.transform.position);
                                road.SetTo(nextNode.transform.position);
                            }
                        } else {
                            m_roads.Add(new Road(gameObject.transform.position, nextNode.transform.position));
                        }
                    } else if (m_roads.Count > i) {
                        m_roads[i] = null;
                    } else {
                        m_roads.Add(null);
                    }
                }

                // Trims roads left over after links were removed from the end of m_nextNodes.
                while (m_roads.Count > m_nextNodes.Count) {
                    m_roads.Pop();
                }
            }
        }

        public void Translate(Vector3 distance) {
            // Skips null road slots, which a cleared link leaves behind.
            foreach (Road road in m_roads) {
                if (road != null) {
                    road.Translate(distance);
                }
            }
        }

        /// <summary>
        /// Unlike Update, it neither nulls nor trims slots for empty links, and it discards the
        /// shape of every valid road.
        /// </summary>
        public void ResetRoads() {
            if (EditorApplicationUtils.IN_EDIT_MODE) {
                for (int i = 0; i < m_nextNodes.Count; ++i) {
                    GameObject nextNode = m_nextNodes[i];
                    if (nextNode != null) {
                        if (nextNode.GetComponent<RoadNodeBhv>() == null) {
                            m_nextNodes[i] = null;
                        } else if (m_roads.Count > i) {
                            Road road = m_roads[i];
                            if (road == null || !road.IsValid()) {
                                m_roads[i] = new Road(gameObject.transform.position, nextNode.transform.position);
                            } else {
                                road.Reset(gameObject.transform.position, nextNode.transform.position);
                            }
                        } else {
                            m_roads.Add(new Road(gameObject.transform.position, nextNode.transform.position));
                        }
                    }
                }
            }
        }

        protected virtual void OnDrawGizmos() {
            Gizmos.color = Color.black;
            foreach (Road road in m_roads) {
                if (road != null && road.IsValid()) {
                    road.OnDrawGizmos();
                }
            }
        }
    }
}
