/*
 * Builds a NavigationGraph from an inspector-set array of RectTransforms. Transitions come from a
 * saved list of rect-to-rect links, produced in the editor by the CreateAndSaveTransitions button,
 * or, when that list is empty, from a spatial search at runtime. Both searches start at the first
 * rect and link each visited rect to its nearest neighbour in each of the four directions,
 * recursing depth-first into neighbours not yet visited. The first graph built is cached, and
 * every later GenerateGraph call returns it.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIVEREX
{
    /// <summary>
    /// Component for creating a NavigationGraphs from an array of RectTransforms.
    /// </summary>
    public class NavigationGraphGenerator : MonoBehaviour
    {
        [Serializable]
        public class RectTransition
        {
            public RectTransform from;
            public RectTransform to;
            public NavigationDirection direction;
        }

        [SerializeField]
        private RectTransform[] nodeRects;
        
        [SerializeField] 
        private List<RectTransition> savedTransitions;
        
        /// <summary>
        /// Once set, GenerateGraph returns this graph and ignores its arguments.
        /// </summary>
        private NavigationGraph _navigationGraph;
        
        /// <summary>
        /// Returns generated or cached NavigationGraph.
        /// </summary>
        /// <param name="onNodeSelected"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public NavigationGraph GenerateGraph(Action<int> onNodeSelected, Func<int, bool> condition = null, int? overrideDefaultID = null)
        {
            // The cached graph comes back unchanged even when a different callback, condition or
            // default id is passed.
            if (_navigationGraph != null)
            {
                return _navigationGraph;
            }
            
            NavigationGraph.Node[] nodes = new NavigationGraph.Node[nodeRects.Length];

            for (var nodeID = 0; nodeID < nodeRects.Length; nodeID++)
            {
                // Every node shares the same onNodeSelected callback, which receives the node's
                // id.
                nodes[nodeID] = new NavigationGraph.Node(nodeID)
                {
                    onSelected = onNodeSelected,
                    targetRect = nodeRects[nodeID]
                };    
            }

            List<NavigationGraph.Transition> transitions = new List<NavigationGraph.Transition>(64);
            
            if (savedTransitions != null && savedTransitions.Count > 0)
            {
                for (var i = 0; i < savedTransitions.Count; i++)
                {
                    NavigationGraph.Node from = null;
                    // A saved rect missing from nodeRects leaves from or to null, and such a
                    // transition is skipped.
                    for (int j = 0; j < nodes.Length; j++)
                    {
                        // If a rect appears twice in nodeRects, the later node matches, because
                        // the loop does not break.
                        if (nodes[j].targetRect == savedTransitions[i].from)
                        {
                            from = nodes[j];
                        }
                    }

                    NavigationGraph.Node to = null;
                    for (int j = 0; j < nodes.Length; j++)
                    {
                        if (nodes[j].targetRect == savedTransitions[i].to)
                        {
                            to = nodes[j];
                        }
                    }
                    
                    if (from == null || to == null)
                    {
                        continue;
                    }

                    // condition is attached only to transitions built from the saved list.
                    // Transitions made by the runtime search carry none.
                    transitions.Add(new NavigationGraph.Transition()
                    {
                        from = from,
                        to = to,
                        direction = savedTransitions[i].direction,
                        condition = condition
                    });
                }
            }
            else
            {
                // The visited set persists between calls, so it is cleared before a new search.
                _processedNodes.Clear();
    
                // Only nodes reachable from nodes[0] through nearest-neighbour links get outgoing
                // transitions.
                CreateTransitions(nodes[0], nodes, transitions);
            }

            // overrideDefaultID indexes nodes, which here equals a Node.id. Without it, the first
            // rect is the default node.
            int overrideID = overrideDefaultID ?? 0;
            _navigationGraph = new NavigationGraph(nodes[overrideID], nodes, transitions.ToArray());

            return _navigationGraph;
        }

        /// <summary>
        /// Placeholder dictionaries to store the node/rect of the closest neighbouring nodes/rects.
        /// </summary>
        private readonly Dictionary<NavigationDirection, NavigationGraph.Node> _closestDirectionNodes = new Dictionary<NavigationDirection, NavigationGraph.Node>()
        {
            {NavigationDirection.Up, null },
            {NavigationDirection.Down, null },
            {NavigationDirection.Right, null },
            {NavigationDirection.Left, null },
        };

        /// <summary>
        /// Plays the same role for the rect search. Both dictionaries are shared fields reused by
        /// every recursive call.
        /// </summary>
        private readonly Dictionary<NavigationDirection, RectTransform> _closestDirectionRects = new Dictionary<NavigationDirection, RectTransform>()
        {
            {NavigationDirection.Up, null },
            {NavigationDirection.Down, null },
            {NavigationDirection.Right, null },
            {NavigationDirection.Left, null },
        };
        
        /// <summary>
        /// The actual algorithm for creating the transitions.
        /// Recursively iterates through all nodes, building a tree like
        /// structure of the closest neighbouring nodes.
        /// </summary>
        private void CreateTransitions(NavigationGraph.Node node, NavigationGraph.Node[] allNodes, List<NavigationGraph.Transition> transitions)
        {
            // Marking a node before recursing keeps two mutually nearest nodes from recursing into
            // each other forever.
            _processedNodes.Add(node);

            // Reset on each call because the dictionary is shared across recursion levels.
            for (int i = 0; i < (int) NavigationDirection.MAX; i++)
            {
                _closestDirectionNodes[(NavigationDirection) i] = null;    
            }

            for (int i = 0; i < allNodes.Length; i++)
            {
                if (allNodes[i] != node)
                {
                    // Offsets use world positions. Z is ignored when choosing a direction but
                    // counts toward distance.
                    float x = allNodes[i].targetRect.position.x - node.targetRect.position.x;
                    float y = allNodes[i].targetRect.position.y - node.targetRect.position.y;

                    // A node at exactly the same position has no direction and gets no transition.
                    if (Vector3.Distance(allNodes[i].targetRect.position, node.targetRect.position) == 0)
                    {
                        continue;
                    }

                    NavigationDirection direction;
                    // Example from (0,0): a node at (100,20) is Right, one at (30,-40) is Down,
                    // and one at (50,50) is a tie and counts as Up.
                    if (Mathf.Abs(x) > Mathf.Abs(y))
                    {
                        direction = x > 0 ? NavigationDirection.Right : NavigationDirection.Left;
                    }
                    else
                    {
                        direction = y > 0 ? NavigationDirection.Up : NavigationDirection.Down;
                    }
                        
                        
                    // The first candidate in a direction is kept outright. Later ones replace it
                    // only if strictly closer, so among equally distant nodes the earliest in
                    // allNodes wins.
                    if (_closestDirectionNodes[direction] == null)
                    {
                        _closestDirectionNodes[direction] = allNodes[i];
                        continue;
                    }

                    if (Vector3.Distance(allNodes[i].targetRect.position, node.targetRect.position) <
                        Vector3.Distance(_closestDirectionNodes[direction].targetRect.position, node.targetRect.position))
                    {
                        _closestDirectionNodes[direction] = allNodes[i];
                    }
                }
            }

            // Each node gets at most one transition per direction. Links need not be mutual: A's
            // nearest on the right may be B while B's nearest on the left is C.
            foreach (KeyValuePair<NavigationDirection, NavigationGraph.Node> kvp in _closestDirectionNodes)
            {
                if (kvp.Value != null)
                {
                    NavigationGraph.Transition transition = new NavigationGraph.Transition
                    {
                        from = node,
                        to = kvp.Value,
                        direction = kvp.Key
                    };
                    
                    transitions.Add(transition);
                }
            }
            
            // Neighbours are copied out before recursing because the nested calls overwrite
            // _closestDirectionNodes.
            List<NavigationGraph.Node> unprocessedNeighbourNodes = new List<NavigationGraph.Node>(4);
            foreach (KeyValuePair<NavigationDirection,NavigationGraph.Node> kvp in _closestDirectionNodes)
            {
                if (kvp.Value != null)
                {
                    unprocessedNeighbourNodes.Add(kvp.Value);
                }
            }

            foreach (var newNode in unprocessedNeighbourNodes)
            {
                // Checked at loop time, since a neighbour may already have been reached through an
                // earlier sibling's recursion.
                if (newNode != null && !_processedNodes.Contains(newNode))
                {
                    CreateTransitions(newNode, allNodes, transitions);
                }
            }   
        }

        /// <summary>
        /// NaughtyAttributes shows this method as an inspector button. Running it replaces
        /// savedTransitions, after which GenerateGraph uses the saved links instead of searching.
        /// </summary>
        [Button]
        private void CreateAndSaveTransitions()
        {
            _processedRects.Clear();
            savedTransitions.Clear();
            
            CreateTransitions(nodeRects[0], nodeRects, savedTransitions);
        }

        /// <summary>
        /// Runs the same search as the node overload, but over rects so that the result can be
        /// serialized into savedTransitions. The two overloads apply identical rules, so saving
        /// links does not change which links a menu gets.
        /// </summary>
        private void CreateTransitions(RectTransform node, RectTransform[] allNodes, List<RectTransition> transitions)
        {
            _processedRects.Add(node);

            for (int i = 0; i < (int) NavigationDirection.MAX; i++)
            {
                _closestDirectionRects[(NavigationDirection) i] = null;    
            }

            for (int i = 0; i < allNodes.Length; i++)
            {
                if (allNodes[i] != node)
                {
                    float x = allNodes[i].position.x - node.position.x;
                    float y = allNodes[i].position.y - node.position.y;

                    // Uses the same exact-overlap skip, tie rule and strictly-closer rule as the
                    // node search.
                    if (Vector3.Distance(allNodes[i].position, node.position) == 0)
                    {
                        continue;
                    }

                    NavigationDirection direction;
                    if (Mathf.Abs(x) > Mathf.Abs(y))
                    {
                        direction = x > 0 ? NavigationDirection.Right : NavigationDirection.Left;
                    }
                    else
                    {
                        direction = y > 0 ? NavigationDirection.Up : NavigationDirection.Down;
                    }
                    
                    if (_closestDirectionRects[direction] == null)
                    {
                        _closestDirectionRects[direction] = allNodes[i];
                        continue;
                    }

                    if (Vector3.Distance(allNodes[i].position, node.position) <
                        Vector3.Distance(_closestDirectionRects[direction].position, node.position))
                    {
                        _closestDirectionRects[direction] = allNodes[i];
                    }
                }
            }

            foreach (KeyValuePair<NavigationDirection, RectTransform> kvp in _closestDirectionRects)
            {
                if (kvp.Value != null)
                {
                    RectTransition transition = new RectTransition
                    {
                        from = node,
                        to = kvp.Value,
                        direction = kvp.Key
                    };
                    
                    transitions.Add(transition);
                }
            }
            
            // Copied before recursing, since nested calls reset _closestDirectionRects.
            List<RectTransform> unprocessedNeighbourNodes = new List<RectTransform>(4);
            foreach (KeyValuePair<NavigationDirection,RectTransform> kvp in _closestDirectionRects)
            {
                if (kvp.Value != null)
                {
                    unprocessedNeighbourNodes.Add(kvp.Value);
                }
            }

            foreach (var newNode in unprocessedNeighbourNodes)
            {
                if (newNode != null && !_processedRects.Contains(newNode))
                {
                    CreateTransitions(newNode, allNodes, transitions);
                }
            }   
        }
        
        /// <summary>
        /// Set that is used in the recursion for processing all nodes;
        /// </summary>
        private HashSet<NavigationGraph.Node> _processedNodes = new HashSet<NavigationGraph.Node>();
        /// <summary>
        /// Visited set for the rect search, cleared by CreateAndSaveTransitions before each run.
        /// </summary>
        private HashSet<RectTransform> _processedRects = new HashSet<RectTransform>();
    }
}
