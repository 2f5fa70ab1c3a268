// Written in the shape Unity's Input System generates from the game's input-actions asset
// (ControlSchemeMain.inputactions, absent from the repository): the "Default" map with every action the
// code uses. Bindings are plain keyboard/mouse and gamepad paths, so every action has a prompt glyph for
// both devices.
using UnityEngine.InputSystem;

public partial class @ControlSchemeMain
{
    /// <summary>
    /// Set once in the constructor. Every instance builds its own asset, so enabling, rebinding or
    /// reading actions on one instance does not affect another.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Parses the JSON, then looks up the Default map and each of its actions into fields, so the
    /// action properties are ready as soon as construction ends.
    /// </summary>
    public @ControlSchemeMain()
    {
        // Button actions fire on press; Move and UIMove are Value actions read as Vector2. The
        // controlSchemes list is empty, so keyboard, mouse and gamepad bindings are all live
        // together with no device grouping. Several keys and buttons drive more than one action,
        // and once the asset is enabled all of those actions trigger from the same press. Which
        // one takes effect is up to the code that reads them.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""ControlSchemeMain"",
    ""maps"": [
        {
            ""name"": ""Default"",
            ""actions"": [
                { ""name"": ""Attack"", ""type"": ""Button"" },
                { ""name"": ""Block"", ""type"": ""Button"" },
                { ""name"": ""Close"", ""type"": ""Button"" },
                { ""name"": ""Dash"", ""type"": ""Button"" },
                { ""name"": ""DialogueSkipButton"", ""type"": ""Button"" },
                { ""name"": ""Drop"", ""type"": ""Button"" },
                { ""name"": ""Interaction"", ""type"": ""Button"" },
                { ""name"": ""Journal"", ""type"": ""Button"" },
                { ""name"": ""Map"", ""type"": ""Button"" },
                { ""name"": ""Menu"", ""type"": ""Button"" },
                { ""name"": ""Move"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""NotesPanel"", ""type"": ""Button"" },
                { ""name"": ""OpenEquipment"", ""type"": ""Button"" },
                { ""name"": ""PhotosPanel"", ""type"": ""Button"" },
                { ""name"": ""QuestBoard"", ""type"": ""Button"" },
                { ""name"": ""QuickAccess1"", ""type"": ""Button"" },
                { ""name"": ""QuickAccess2"", ""type"": ""Button"" },
                { ""name"": ""QuickAccess3"", ""type"": ""Button"" },
                { ""name"": ""Run"", ""type"": ""Button"" },
                { ""name"": ""SelectLeft"", ""type"": ""Button"" },
                { ""name"": ""SelectRight"", ""type"": ""Button"" },
                { ""name"": ""Skip"", ""type"": ""Button"" },
                { ""name"": ""TriggerLeft"", ""type"": ""Button"" },
                { ""name"": ""TriggerRight"", ""type"": ""Button"" },
                { ""name"": ""UIActionPrimary"", ""type"": ""Button"" },
                { ""name"": ""UIActionSecondary"", ""type"": ""Button"" },
                { ""name"": ""UIActionTertiary"", ""type"": ""Button"" },
                { ""name"": ""UIApplySettings"", ""type"": ""Button"" },
                { ""name"": ""UIDialogueChoose"", ""type"": ""Button"" },
                { ""name"": ""UIMove"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" }
            ],
            ""bindings"": [
                { ""path"": ""<Mouse>/leftButton"", ""action"": ""Attack"" },
                { ""path"": ""<Gamepad>/buttonWest"", ""action"": ""Attack"" },
                { ""path"": ""<Mouse>/rightButton"", ""action"": ""Block"" },
                { ""path"": ""<Gamepad>/leftTrigger"", ""action"": ""Block"" },
                { ""path"": ""<Keyboard>/escape"", ""action"": ""Close"" },
                { ""path"": ""<Gamepad>/buttonEast"", ""action"": ""Close"" },
                { ""path"": ""<Keyboard>/space"", ""action"": ""Dash"" },
                { ""path"": ""<Gamepad>/buttonEast"", ""action"": ""Dash"" },
                { ""path"": ""<Keyboard>/space"", ""action"": ""DialogueSkipButton"" },
                { ""path"": ""<Gamepad>/buttonSouth"", ""action"": ""DialogueSkipButton"" },
                { ""path"": ""<Keyboard>/q"", ""action"": ""Drop"" },
                { ""path"": ""<Gamepad>/buttonNorth"", ""action"": ""Drop"" },
                { ""path"": ""<Keyboard>/e"", ""action"": ""Interaction"" },
                { ""path"": ""<Gamepad>/buttonSouth"", ""action"": ""Interaction"" },
                { ""path"": ""<Keyboard>/j"", ""action"": ""Journal"" },
                { ""path"": ""<Gamepad>/select"", ""action"": ""Journal"" },
                { ""path"": ""<Keyboard>/m"", ""action"": ""Map"" },
                { ""path"": ""<Gamepad>/dpad/down"", ""action"": ""Map"" },
                { ""path"": ""<Keyboard>/escape"", ""action"": ""Menu"" },
                { ""path"": ""<Gamepad>/start"", ""action"": ""Menu"" },
                { ""name"": ""WASD"", ""path"": ""2DVector"", ""action"": ""Move"", ""isComposite"": true },
                { ""name"": ""up"", ""path"": ""<Keyboard>/w"", ""action"": ""Move"", ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/s"", ""action"": ""Move"", ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/a"", ""action"": ""Move"", ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/d"", ""action"": ""Move"", ""isPartOfComposite"": true },
                { ""path"": ""<Gamepad>/leftStick"", ""action"": ""Move"" },
                { ""path"": ""<Keyboard>/1"", ""action"": ""NotesPanel"" },
                { ""path"": ""<Gamepad>/buttonWest"", ""action"": ""NotesPanel"" },
                { ""path"": ""<Keyboard>/tab"", ""action"": ""OpenEquipment"" },
                { ""path"": ""<Gamepad>/buttonNorth"", ""action"": ""OpenEquipment"" },
                { ""path"": ""<Keyboard>/2"", ""action"": ""PhotosPanel"" },
                { ""path"": ""<Gamepad>/buttonNorth"", ""action"": ""PhotosPanel"" },
                { ""path"": ""<Keyboard>/l"", ""action"": ""QuestBoard"" },
                { ""path"": ""<Gamepad>/rightStickPress"", ""action"": ""QuestBoard"" },
                { ""path"": ""<Keyboard>/1"", ""action"": ""QuickAccess1"" },
                { ""path"": ""<Gamepad>/dpad/left"", ""action"": ""QuickAccess1"" },
                { ""path"": ""<Keyboard>/2"", ""action"": ""QuickAccess2"" },
                { ""path"": ""<Gamepad>/dpad/up"", ""action"": ""QuickAccess2"" },
                { ""path"": ""<Keyboard>/3"", ""action"": ""QuickAccess3"" },
                { ""path"": ""<Gamepad>/dpad/right"", ""action"": ""QuickAccess3"" },
                { ""path"": ""<Keyboard>/leftShift"", ""action"": ""Run"" },
                { ""path"": ""<Gamepad>/leftStickPress"", ""action"": ""Run"" },
                { ""path"": ""<Keyboard>/q"", ""action"": ""SelectLeft"" },
                { ""path"": ""<Gamepad>/leftShoulder"", ""action"": ""SelectLeft"" },
                { ""path"": ""<Keyboard>/e"", ""action"": ""SelectRight"" },
                { ""path"": ""<Gamepad>/rightShoulder"", ""action"": ""SelectRight"" },
                { ""path"": ""<Keyboard>/space"", ""action"": ""Skip"" },
                { ""path"": ""<Gamepad>/buttonSouth"", ""action"": ""Skip"" },
                { ""path"": ""<Keyboard>/z"", ""action"": ""TriggerLeft"" },
                { ""path"": ""<Gamepad>/leftTrigger"", ""action"": ""TriggerLeft"" },
                { ""path"": ""<Keyboard>/c"", ""action"": ""TriggerRight"" },
                { ""path"": ""<Gamepad>/rightTrigger"", ""action"": ""TriggerRight"" },
                { ""path"": ""<Keyboard>/enter"", ""action"": ""UIActionPrimary"" },
                { ""path"": ""<Gamepad>/buttonSouth"", ""action"": ""UIActionPrimary"" },
                { ""path"": ""<Keyboard>/f"", ""action"": ""UIActionSecondary"" },
                { ""path"": ""<Gamepad>/buttonWest"", ""action"": ""UIActionSecondary"" },
                { ""path"": ""<Keyboard>/r"", ""action"": ""UIActionTertiary"" },
                { ""path"": ""<Gamepad>/buttonNorth"", ""action"": ""UIActionTertiary"" },
                { ""path"": ""<Keyboard>/space"", ""action"": ""UIApplySettings"" },
                { ""path"": ""<Gamepad>/start"", ""action"": ""UIApplySettings"" },
                { ""path"": ""<Keyboard>/enter"", ""action"": ""UIDialogueChoose"" },
                { ""path"": ""<Gamepad>/buttonSouth"", ""action"": ""UIDialogueChoose"" },
                { ""name"": ""Arrows"", ""path"": ""2DVector"", ""action"": ""UIMove"", ""isComposite"": true },
                { ""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""action"": ""UIMove"", ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""action"": ""UIMove"", ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""action"": ""UIMove"", ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""action"": ""UIMove"", ""isPartOfComposite"": true },
                { ""path"": ""<Gamepad>/dpad"", ""action"": ""UIMove"" },
                { ""path"": ""<Gamepad>/leftStick"", ""action"": ""UIMove"" }
            ]
        }
    ],
    ""controlSchemes"": []
}");
        // Default
        m_Default = asset.FindActionMap("Default", throwIfNotFound: true);
        // throwIfNotFound makes a name missing from the JSON throw here, during construction,
        // instead of leaving a null field. Renaming an action therefore means changing both the
        // JSON and this line.
        m_Default_Attack = m_Default.FindAction("Attack", throwIfNotFound: true);
        // Block is the right mouse button or the left gamepad trigger.
        m_Default_Block = m_Default.FindAction("Block", throwIfNotFound: true);
        // Close and Menu share Escape, so one Escape press triggers both. On a gamepad, Close is
        // buttonEast and Menu is start.
        m_Default_Close = m_Default.FindAction("Close", throwIfNotFound: true);
        // Dash shares buttonEast with Close, and Space with DialogueSkipButton, Skip and
        // UIApplySettings.
        m_Default_Dash = m_Default.FindAction("Dash", throwIfNotFound: true);
        // DialogueSkipButton and Skip have identical bindings: Space and buttonSouth.
        m_Default_DialogueSkipButton = m_Default.FindAction("DialogueSkipButton", throwIfNotFound: true);
        // Drop shares Q with SelectLeft, and buttonNorth with OpenEquipment, PhotosPanel and
        // UIActionTertiary.
        m_Default_Drop = m_Default.FindAction("Drop", throwIfNotFound: true);
        // Interaction shares E with SelectRight, and buttonSouth with Skip, UIActionPrimary and
        // UIDialogueChoose.
        m_Default_Interaction = m_Default.FindAction("Interaction", throwIfNotFound: true);
        // Journal is J or the gamepad select button, neither shared with another action.
        m_Default_Journal = m_Default.FindAction("Journal", throwIfNotFound: true);
        // Map is bound to dpad down on the gamepad, and the whole dpad also drives UIMove.
        m_Default_Map = m_Default.FindAction("Map", throwIfNotFound: true);
        m_Default_Menu = m_Default.FindAction("Menu", throwIfNotFound: true);
        // Move combines a WASD 2DVector composite with the gamepad left stick. The composite
        // builds each axis from its key pair, so W alone reads (0, 1), and by default W with D
        // reads about (0.71, 0.71) after normalizing. When keys and stick are both actuated, the
        // action follows the control with the larger actuation.
        m_Default_Move = m_Default.FindAction("Move", throwIfNotFound: true);
        // NotesPanel shares key 1 with QuickAccess1, and buttonWest with Attack and
        // UIActionSecondary.
        m_Default_NotesPanel = m_Default.FindAction("NotesPanel", throwIfNotFound: true);
        // OpenEquipment is Tab, or buttonNorth on the gamepad, which three other actions also use.
        m_Default_OpenEquipment = m_Default.FindAction("OpenEquipment", throwIfNotFound: true);
        // PhotosPanel shares key 2 with QuickAccess2.
        m_Default_PhotosPanel = m_Default.FindAction("PhotosPanel", throwIfNotFound: true);
        m_Default_QuestBoard = m_Default.FindAction("QuestBoard", throwIfNotFound: true);
        // QuickAccess1 to QuickAccess3 use keys 1 to 3 and dpad left, up and right, which also
        // feed UIMove.
        m_Default_QuickAccess1 = m_Default.FindAction("QuickAccess1", throwIfNotFound: true);
        m_Default_QuickAccess2 = m_Default.FindAction("QuickAccess2", throwIfNotFound: true);
        m_Default_QuickAccess3 = m_Default.FindAction("QuickAccess3", throwIfNotFound: true);
        // Run is Left Shift or a left stick press, on the same stick that feeds Move.
        m_Default_Run = m_Default.FindAction("Run", throwIfNotFound: true);
        m_Default_SelectLeft = m_Default.FindAction("SelectLeft", throwIfNotFound: true);
        // SelectRight shares E with Interaction and uses the right shoulder on the gamepad;
        // SelectLeft mirrors it with Q and the left shoulder.
        m_Default_SelectRight = m_Default.FindAction("SelectRight", throwIfNotFound: true);
        m_Default_Skip = m_Default.FindAction("Skip", throwIfNotFound: true);
        // TriggerLeft shares the left trigger with Block; TriggerRight alone uses the right
        // trigger.
        m_Default_TriggerLeft = m_Default.FindAction("TriggerLeft", throwIfNotFound: true);
        m_Default_TriggerRight = m_Default.FindAction("TriggerRight", throwIfNotFound: true);
        // UIActionPrimary and UIDialogueChoose have identical bindings: Enter and buttonSouth.
        m_Default_UIActionPrimary = m_Default.FindAction("UIActionPrimary", throwIfNotFound: true);
        // UIActionSecondary is F or buttonWest, and UIActionTertiary is R or buttonNorth; both
        // gamepad buttons also serve other actions.
        m_Default_UIActionSecondary = m_Default.FindAction("UIActionSecondary", throwIfNotFound: true);
        m_Default_UIActionTertiary = m_Default.FindAction("UIActionTertiary", throwIfNotFound: true);
        // UIApplySettings shares Space with Dash and the skip actions, and start with Menu.
        m_Default_UIApplySettings = m_Default.FindAction("UIApplySettings", throwIfNotFound: true);
        m_Default_UIDialogueChoose = m_Default.FindAction("UIDialogueChoose", throwIfNotFound: true);
        // UIMove takes the arrow keys as a 2DVector composite plus the gamepad dpad and left
        // stick, so the stick drives Move and UIMove together.
        m_Default_UIMove = m_Default.FindAction("UIMove", throwIfNotFound: true);
    }

    /// <summary>
    /// Enables every map and action in the asset at once. Actions start disabled, so none of them
    /// reports input until this has been called.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    // Default
    private readonly InputActionMap m_Default;
    /// <summary>
    /// Each action field is readonly and assigned once in the constructor, so the InputAction
    /// instances never change for the life of an instance.
    /// </summary>
    private readonly InputAction m_Default_Attack;
    private readonly InputAction m_Default_Block;
    private readonly InputAction m_Default_Close;
    private readonly InputAction m_Default_Dash;
    private readonly InputAction m_Default_DialogueSkipButton;
    private readonly InputAction m_Default_Drop;
    private readonly InputAction m_Default_Interaction;
    private readonly InputAction m_Default_Journal;
    private readonly InputAction m_Default_Map;
    private readonly InputAction m_Default_Menu;
    private readonly InputAction m_Default_Move;
    private readonly InputAction m_Default_NotesPanel;
    private readonly InputAction m_Default_OpenEquipment;
    private readonly InputAction m_Default_PhotosPanel;
    private readonly InputAction m_Default_QuestBoard;
    private readonly InputAction m_Default_QuickAccess1;
    private readonly InputAction m_Default_QuickAccess2;
    private readonly InputAction m_Default_QuickAccess3;
    private readonly InputAction m_Default_Run;
    private readonly InputAction m_Default_SelectLeft;
    private readonly InputAction m_Default_SelectRight;
    private readonly InputAction m_Default_Skip;
    private readonly InputAction m_Default_TriggerLeft;
    private readonly InputAction m_Default_TriggerRight;
    private readonly InputAction m_Default_UIActionPrimary;
    private readonly InputAction m_Default_UIActionSecondary;
    private readonly InputAction m_Default_UIActionTertiary;
    private readonly InputAction m_Default_UIApplySettings;
    private readonly InputAction m_Default_UIDialogueChoose;
    private readonly InputAction m_Default_UIMove;

    /// <summary>
    /// A light value-type view over the wrapper. It copies only the reference, so every copy
    /// returns the same InputAction objects.
    /// </summary>
    public struct DefaultActions
    {
        /// <summary>
        /// The view's only state. A default DefaultActions leaves it null, and reading any property
        /// then throws.
        /// </summary>
        private @ControlSchemeMain m_Wrapper;
        public DefaultActions(@ControlSchemeMain wrapper) { m_Wrapper = wrapper; }
        public InputAction @Attack => m_Wrapper.m_Default_Attack;
        public InputAction @Block => m_Wrapper.m_Default_Block;
        public InputAction @Close => m_Wrapper.m_Default_Close;
        public InputAction @Dash => m_Wrapper.m_Default_Dash;
        public InputAction @DialogueSkipButton => m_Wrapper.m_Default_DialogueSkipButton;
        public InputAction @Drop => m_Wrapper.m_Default_Drop;
        public InputAction @Interaction => m_Wrapper.m_Default_Interaction;
        public InputAction @Journal => m_Wrapper.m_Default_Journal;
        public InputAction @Map => m_Wrapper.m_Default_Map;
        public InputAction @Menu => m_Wrapper.m_Default_Menu;
        /// <summary>
        /// Subscribing to Default.Move in two places attaches both handlers to the same action,
        /// since each property returns the stored field.
        /// </summary>
        public InputAction @Move => m_Wrapper.m_Default_Move;
        public InputAction @NotesPanel => m_Wrapper.m_Default_NotesPanel;
        public InputAction @OpenEquipment => m_Wrapper.m_Default_OpenEquipment;
        public InputAction @PhotosPanel => m_Wrapper.m_Default_PhotosPanel;
        public InputAction @QuestBoard => m_Wrapper.m_Default_QuestBoard;
        public InputAction @QuickAccess1 => m_Wrapper.m_Default_QuickAccess1;
        public InputAction @QuickAccess2 => m_Wrapper.m_Default_QuickAccess2;
        public InputAction @QuickAccess3 => m_Wrapper.m_Default_QuickAccess3;
        public InputAction @Run => m_Wrapper.m_Default_Run;
        public InputAction @SelectLeft => m_Wrapper.m_Default_SelectLeft;
        public InputAction @SelectRight => m_Wrapper.m_Default_SelectRight;
        public InputAction @Skip => m_Wrapper.m_Default_Skip;
        public InputAction @TriggerLeft => m_Wrapper.m_Default_TriggerLeft;
        public InputAction @TriggerRight => m_Wrapper.m_Default_TriggerRight;
        public InputAction @UIActionPrimary => m_Wrapper.m_Default_UIActionPrimary;
        public InputAction @UIActionSecondary => m_Wrapper.m_Default_UIActionSecondary;
        public InputAction @UIActionTertiary => m_Wrapper.m_Default_UIActionTertiary;
        public InputAction @UIApplySettings => m_Wrapper.m_Default_UIApplySettings;
        public InputAction @UIDialogueChoose => m_Wrapper.m_Default_UIDialogueChoose;
        public InputAction @UIMove => m_Wrapper.m_Default_UIMove;
    }

    /// <summary>
    /// Makes a new struct on each read, which needs no heap allocation, yet every one of them
    /// points at this instance's actions.
    /// </summary>
    public DefaultActions @Default => new DefaultActions(this);
}
