/*
 * Holds a fixed set of menu nodes, each tied to a RectTransform, plus directional transitions
 * between them, and moves a current-node pointer in response to a 2D UI move input. HandleInput
 * reduces the stick or d-pad vector to one of four directions and throttles repeats with a
 * cooldown. It then takes the transition leaving the current node in that direction, steps past
 * inactive target rects by following further transitions in the same direction, and fires the new
 * node's onSelected callback. The node and transition arrays are stored as given, not copied.
 */
using System;
using UnityEngine;

namespace MIVEREX
{
    /// <summary>
    /// Generic navigation graph to allow for menu navigation using Up, Left, Right, and Down directions;
    /// </summary>
    public class NavigationGraph
    {
        /// <summary>
        /// Container class to store RectTransforms that describe positions inside menus etc.
        /// </summary>
        public class Node
        {
            public int id;
            public RectTransform targetRect;

            public Action<int> onPress;
            public Action<int> onSelected;
            
            public Node(int id)
            {
                this.id = id;
            }
        }

        /// <summary>
        /// Describes the possibility to transition to a new Node using a specified direction
        /// </summary>
        public class Transition
        {
            public Node from;
            public Node to;
            public NavigationDirection direction;
            /// <summary>
            /// Receives the target node's position in nodes, not its id. A null condition allows
            /// the move.
            /// </summary>
            public Func<int, bool> condition;

            public override string ToString()
            {
                string directionString = direction switch
                {
                    NavigationDirection.Left => "←",
                    NavigationDirection.Right => "→",
                    NavigationDirection.Up => "↑",
                    NavigationDirection.Down => "↓"
                };
                return $"{from.targetRect.name}({from.id}) {directionString} {to.targetRect.name}({to.id})";
            }
        }
        
        public Node[] nodes;
        public Transition[] transitions;

        public Node currentNode;

        public Node defaultNode;

        /// <summary>
        /// defaultNode also becomes the starting current node. No callback fires until
        /// SelectCurrentNode or SelectDefaultNode is called.
        /// </summary>
        public NavigationGraph(Node defaultNode, Node[] allNodes, Transition[] transitions)
        {
            this.nodes = allNodes;
            this.transitions = transitions;
            this.defaultNode = defaultNode;
            currentNode = defaultNode;
        }

        public Node GetNode(int nodeIndex)
        {
            return nodes[nodeIndex];
        }

        /// <summary>
        /// Time.time of the last successful move. A value of 0 means the next move is not
        /// throttled.
        /// </summary>
        private float _lastNavigationTime;
        public float navigationCooldown = 0.2f;

        /// <summary>
        /// Returns whether the selection moved, plus the direction that was read. The direction is
        /// null when the cooldown blocks input, and it is set with false when no usable transition
        /// exists.
        /// </summary>
        public (bool inputProcessed, NavigationDirection? processedDirection) HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            Vector2 navigationV = actions.UIMove.ReadValue<Vector2>();

            NavigationDirection? processedDirection = default;

            // Releasing the input clears the cooldown, so a fresh press moves at once and only
            // held input repeats at navigationCooldown intervals.
            if (actions.UIMove.WasReleasedThisFrame())
            {
                _lastNavigationTime = 0;
            }

            if (navigationV.magnitude != 0)
            {
                // The dominant axis wins and ties go vertical: (0.6, -0.6) gives Down, and (0.7,
                // 0.2) gives Right.
                if (Mathf.Abs(navigationV.x) > Mathf.Abs(navigationV.y))
                {
                    processedDirection = navigationV.x > 0 ? NavigationDirection.Right : NavigationDirection.Left;
                }
                else
                {
                    processedDirection = navigationV.y > 0 ? NavigationDirection.Up : NavigationDirection.Down;
                }
            }
            else
            {
                return (false, processedDirection);
            }

            // With the default 0.2 cooldown, a move at time 1.0 blocks further moves until
            // Time.time exceeds 1.2.
            if (UnityEngine.Time.time > _lastNavigationTime + navigationCooldown)
            {
                foreach (Transition transition in transitions)
                {
                    var node = transition.to;
                    var nodeIndex = -1;
                    // Finds the target's position in nodes to pass to the condition. A transition
                    // whose target is not in nodes is ignored.
                    for (var nodeID = 0; nodeID < nodes.Length; nodeID++)
                    {
                        if (nodes[nodeID] == node)
                        {
                            nodeIndex = nodeID;
                            break;
                        }
                    }
    
                    if (nodeIndex >= 0)
                    {
                        if (transition.direction == processedDirection && transition.from == currentNode)
                        {
                            if (transition.condition == null || transition.condition.Invoke(nodeIndex))
                            {
                                Node node2 = transition.to;
                                bool foundValidTargetNode = true;
                                int skipSteps = 0;

                                // If node2 is currently not active / enabled,
                                // let's find another node that is based on the 
                                // found valid direction.
                                while (!node2.targetRect.gameObject.activeInHierarchy || !node2.targetRect.gameObject.activeSelf)
                                {
                                    // Each step follows the first transition leaving the inactive
                                    // node in the same direction. Capping the steps at
                                    // transitions.Length ends the loop when inactive nodes point
                                    // at each other. A dead end abandons this transition, and the
                                    // outer loop goes on to the next one.
                                    bool foundNextDirection = false;
                                    foreach (Transition transition2 in transitions)                                    
                                    {
                                        if (transition2.from == node2 && transition2.direction == processedDirection)
                                        {
                                            foundNextDirection = true;
                                            node2 = transition2.to;
                                            break;    
                                        }
                                    }

                                    if (!foundNextDirection || ++skipSteps > transitions.Length)
                                    {
                                        foundValidTargetNode = false;
                                        break;
                                    }
                                }

                                if (foundValidTargetNode)
                                {
                                    currentNode = node2;
                                    SelectCurrentNode();
                                
                                    // Only a successful move restarts the cooldown.
                                    _lastNavigationTime = UnityEngine.Time.time;
                                    return (true, processedDirection);
                                }
                            }
                        }
                    }
                }  
            }
            else   
            {
                return (false, null);
            }

            // Reached when no transition from the current node in this direction leads to an
            // active node that its condition allows.
            return (false, processedDirection);
        }

        public void SelectCurrentNode()
        {
            currentNode?.onSelected?.Invoke(currentNode.id);
        }

        public int GetCurrentNodeIndex()
        {
            if (currentNode == null)
            {
                return -1;
            }
            // This is Node.id, which need not equal the node's position in nodes.
            return currentNode.id;
        }

        public void SelectDefaultNode()
        {
            currentNode = defaultNode;
            SelectCurrentNode();
            // Starts the cooldown so that input held while the menu opens does not move off the
            // default node at once.
            _lastNavigationTime = UnityEngine.Time.time;
        }
        
        /// <summary>
        /// nodeID is a Node.id, the rect's index in the list the graph was built from (a dynamic graph
        /// leaves inactive rects out of nodes). With no such node the selection stays.
        /// </summary>
        public void ForceSelectNode(int nodeID, bool fireCallback = true)
        {
            currentNode = Array.Find(nodes, node => node.id == nodeID) ?? currentNode;
            if (fireCallback)
            {
                SelectCurrentNode();
            }
        }
    }
}
