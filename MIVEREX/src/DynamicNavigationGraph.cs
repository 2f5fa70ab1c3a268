/*
 * Builds a directional navigation graph over a set of UI RectTransforms, linking each reached
 * element to its nearest neighbour above, below, left and right by on-screen position.
 * GenerateGraph filters out inactive elements and fills Node objects taken from a pool made once
 * in the constructor. It then starts CreateTransitions at the default node, which recurses
 * depth-first through each nearest neighbour it finds and fills pooled Transition slots. The
 * _processedNodes set, cleared per call, stops the recursion revisiting nodes, so only nodes
 * reachable by nearest-neighbour steps from the default node get outgoing transitions. Two static
 * helpers give link counts for a full grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX {
    public class DynamicNavigationGraph {
        /// <summary>
        /// Nodes whose transitions were already built during the current GenerateGraph call; every
        /// level of the CreateTransitions recursion shares this set.
        /// </summary>
        private readonly HashSet<NavigationGraph.Node> _processedNodes = new();
        private readonly int                           _nodePoolLimit;
        private readonly int                           _transitionPoolLimit;
        private readonly List<NavigationGraph.Node>    _nodePool;
        private readonly List<NavigationGraph.Transition> _transitionPool;

        /// <summary>
        /// Allocates every Node and Transition up front; later calls only reassign their fields, so
        /// the two limits cap how many active elements and links one graph can have.
        /// </summary>
        public DynamicNavigationGraph(int nodePoolLimit, int transitionPoolLimit) {
            _nodePoolLimit = nodePoolLimit;
            _transitionPoolLimit = transitionPoolLimit;

            _nodePool = new List<NavigationGraph.Node>(_nodePoolLimit);

            for (int i = 0; i < _nodePoolLimit; i++) {
                // Id -1 marks a pooled node not yet assigned to an element; GenerateGraph
                // overwrites it.
                _nodePool.Add(new NavigationGraph.Node(-1));
            }

            _transitionPool = new List<NavigationGraph.Transition>(_transitionPoolLimit);

            for (int i = 0; i < _transitionPoolLimit; i++) {
                _transitionPool.Add(new NavigationGraph.Transition());
            }
        }

        /// <summary>
        /// Returns null for a null or empty list, when every element is inactive, or when the
        /// active count exceeds the node pool. defaultNodeID and each node id are positions in
        /// rectTransforms, not in the filtered list, and condition is attached unchanged to every
        /// transition.
        /// </summary>
        public NavigationGraph GenerateGraph(IReadOnlyList<RectTransform> rectTransforms, Action<int> onNodeSelected, Func<int, bool> condition = null, int defaultNodeID = 0) {
            if (rectTransforms == null || rectTransforms.Count == 0) {
                UnityEngine.Debug.LogError("RectTransform list is empty.");
                return null;
            }

            // Filter out inactive RectTransforms
            List<(RectTransform rect, int originalIndex)> activeRectTransforms = new();
            for (int i = 0; i < rectTransforms.Count; i++) {
                var rect = rectTransforms[i];
                if (rect.gameObject.activeInHierarchy) {
                    // Keeps the position in the caller's list so ids stay stable when earlier
                    // elements are inactive: with five elements and index 1 inactive, the nodes
                    // get ids 0, 2, 3 and 4.
                    activeRectTransforms.Add((rect, i));
                }
                else {
                    UnityEngine.Debug.Log($"Skipped inactive RectTransform: {rect.name}");
                }
            }

            int nodeCount = activeRectTransforms.Count;

            if (nodeCount == 0) {
                UnityEngine.Debug.LogWarning("No active RectTransforms available to create nodes.");
                return null;
            }

            if (nodeCount > _nodePoolLimit) {
                UnityEngine.Debug.LogError("Node pool limit exceeded.");
                return null;
            }

            NavigationGraph.Node[] nodes = new NavigationGraph.Node[nodeCount];
            Dictionary<int, NavigationGraph.Node> nodeMap = new();

            // Assign nodes for active RectTransforms
            for (int i = 0; i < nodeCount; i++) {
                var activeRect = activeRectTransforms[i];
                // Pool slot i is reused on every call, so the same Node objects are rewritten each
                // time a graph is generated.
                NavigationGraph.Node node = _nodePool[i];
                int originalIndex = activeRect.originalIndex; // Use the original index

                node.id = originalIndex;
                node.onSelected = onNodeSelected;
                node.targetRect = activeRect.rect;

                nodes[i] = node;
                nodeMap[originalIndex] = node; // Map using original index
            }

            List<NavigationGraph.Transition> transitions = new List<NavigationGraph.Transition>();
            // Must be emptied before the recursion starts, or nodes from an earlier call would
            // count as processed and get no transitions.
            _processedNodes.Clear();

            // Select the default node if it is active
            NavigationGraph.Node defaultNode = null;
            if (nodeMap.TryGetValue(defaultNodeID, out defaultNode)) {
                CreateTransitions(defaultNode, nodes, transitions, condition);
            }
            else {
                UnityEngine.Debug.LogWarning("Default node ID is not active. Selecting the first active node as default.");
                // Falls back to the first active element: defaultNodeID 1 with index 1 inactive
                // gives the node with id 0.
                defaultNode = nodes[0];
                CreateTransitions(defaultNode, nodes, transitions, condition);
            }

            NavigationGraph graph = new NavigationGraph(defaultNode, nodes, transitions.ToArray());
            UnityEngine.Debug.Log("Navigation graph generated successfully.");

            return graph;
        }


        /// <summary>
        /// Adds up to four transitions from node, one per direction, then recurses into each chosen
        /// neighbour not yet processed. Links are one-way: B being A's nearest Right neighbour does
        /// not make A B's Left neighbour, since B gets its own search.
        /// </summary>
        private void CreateTransitions(NavigationGraph.Node node, NavigationGraph.Node[] allNodes, List<NavigationGraph.Transition> transitions, Func<int, bool> condition) {
            // Marked before recursing so a neighbour whose nearest node is this one does not
            // recurse back into it.
            _processedNodes.Add(node);

            Dictionary<NavigationDirection, NavigationGraph.Node> closestNodes = new Dictionary<NavigationDirection, NavigationGraph.Node> {
                { NavigationDirection.Up, null },
                { NavigationDirection.Down, null },
                { NavigationDirection.Left, null },
                { NavigationDirection.Right, null }
            };

            foreach (NavigationGraph.Node otherNode in allNodes) {
                if (otherNode != node) {
                    // Uses world positions, so links follow where elements are drawn rather than
                    // their order in the list.
                    Vector3 direction = otherNode.targetRect.position - node.targetRect.position;

                    // Elements at the same position get no link to each other, since no direction
                    // can be chosen.
                    if (direction.magnitude == 0) continue;

                    NavigationDirection dir;

                    // The larger axis decides the direction and ties go vertical. For an offset of
                    // (3, -5), |x| 3 is not above |y| 5 and y is negative, so the neighbour falls
                    // under Down.
                    if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)) {
                        dir = direction.x > 0 ? NavigationDirection.Right : NavigationDirection.Left;
                    }
                    else {
                        dir = direction.y > 0 ? NavigationDirection.Up : NavigationDirection.Down;
                    }

                    if (closestNodes[dir] == null) {
                        closestNodes[dir] = otherNode;
                    }
                    else {
                        // Nearest by straight-line distance, so within one direction an aligned
                        // far element loses to a nearer diagonal one: (10, 0) at distance 10 loses
                        // to (5, 4) at about 6.4, both counted as Right.
                        float newDistance = Vector3.Distance(otherNode.targetRect.position, node.targetRect.position);
                        float existingDistance = Vector3.Distance(closestNodes[dir].targetRect.position, node.targetRect.position);

                        if (newDistance < existingDistance) {
                            closestNodes[dir] = otherNode;
                        }
                    }
                }
            }

            foreach (KeyValuePair<NavigationDirection, NavigationGraph.Node> entry in closestNodes) {
                if (entry.Value != null) {
                    // Hitting the limit stops this node's remaining links and skips recursion from
                    // it; frames higher in the recursion still continue and reach this check
                    // again.
                    if (transitions.Count >= _transitionPoolLimit) {
                        UnityEngine.Debug.LogError("Transition pool limit exceeded.");
                        return;
                    }

                    // transitions.Count is also the next free pool index, because slots are used
                    // in the order transitions are added.
                    NavigationGraph.Transition transition = _transitionPool[transitions.Count];

                    transition.from = node;
                    transition.to = entry.Value;
                    transition.direction = entry.Key;
                    transition.condition = condition;

                    transitions.Add(transition);

                    UnityEngine.Debug.Log($"Transition added: Node {node.id} -> Node {entry.Value.id} ({entry.Key})");
                }
            }

            foreach (NavigationGraph.Node closestNode in closestNodes.Values) {
                if (closestNode != null && !_processedNodes.Contains(closestNode)) {
                    CreateTransitions(closestNode, allNodes, transitions, condition);
                }
            }
        }

        /// <summary>
        /// Undirected links of a full rows by columns grid where each cell links only to horizontal
        /// and vertical neighbours. For 3 rows and 4 columns: 3*3 horizontal plus 4*2 vertical
        /// gives 17.
        /// </summary>
        public static int CalculateTotalConnectionsForMatrixGraph(int rows, int columns) {
            int screenHorizontalConnections = rows * (columns - 1);
            int screenVerticalConnections = columns * (rows - 1);

            return screenHorizontalConnections + screenVerticalConnections;
        }

        /// <summary>
        /// Each link yields a transition in both directions, so the 3 by 4 grid needs 34, a usable
        /// transitionPoolLimit for such a grid.
        /// </summary>
        public static int CalculateTotalTransitionsForMatrixGraph(int rows, int columns) {
            int totalScreenConnections = CalculateTotalConnectionsForMatrixGraph(rows, columns);

            return totalScreenConnections * 2;
        }
    }
}
