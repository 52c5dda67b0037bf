/*
 * Presents one game-logic object over separate state, rendering, server-sync, input and AI
 * managers. Most members only pass calls or properties through to one of them. The constructor
 * builds the layer list, points the AI's and renderer's callbacks at input-manager methods, and
 * re-raises the state and input managers' events with this object as sender. glogic_load rebuilds
 * the game objects and fixed meld data before play. Dispose unhooks the forwarders and AI
 * callbacks, then resets the input, AI, state and render managers.
 */
using Core;
using Core.Web;
using Microsoft.Extensions.Logging;
using Models;
using System.Drawing;

namespace hfLogic.V2
{
    public class GameLogicV2 : IGameLogic, IDisposable
    {
        private readonly GameStateManager _state;
        private readonly RenderingManager _render;
        private readonly ServerSyncManager _server;
        private readonly InputManager _input;
        private readonly AiManager _ai;
        /// <summary>
        /// Each forwarder is kept in a field because removing a handler needs the same delegate
        /// instance that was added; a new lambda in Dispose would not match and the subscription
        /// would stay.
        /// </summary>
        private readonly EventHandler _stateScoreFwd;
        private readonly EventHandler _stateMathFwd;
        private readonly EventHandler _inputMathFwd;
        private readonly EventHandler _inputScoreFwd;
        private readonly EventHandler _inputToggleFwd;
        private readonly EventHandler<ExceptionEventArgs> _inputErrorFwd;
        private readonly EventHandler<MsgEventArgs> _inputMessageFwd;

        private readonly ILogger<GameLogicV2> _logger;

        public event EventHandler<ExceptionEventArgs>? Error;
        public event EventHandler<MsgEventArgs>? Message;
        public event EventHandler? math_changed;
        public event EventHandler? ScoreChanged;
        public event EventHandler? toggle_settings;
        /// <summary>
        /// Holds the managers' own list instances, not copies, so cards moved within those lists
        /// show up here without a rebuild. If a manager replaces a list object, Layers keeps the
        /// old one until LayersInit runs again.
        /// </summary>
        public List<List<GO>> Layers { get; } = new List<List<GO>>();
        public string background_style { get; set; } = string.Empty;

        public GameLogicV2(GameStateManager state, RenderingManager render, ServerSyncManager server, InputManager input, AiManager ai, ILoggerFactory loggerFactory)
        {
            _state = state;
            _render = render;
            _server = server;
            _input = input;
            _ai = ai;
            _logger = loggerFactory.CreateLogger<GameLogicV2>();
            // This runs after _state and _render are assigned, because the layer getters read from
            // them.
            LayersInit();
            // wire AI callbacks (required)
            _ai.AddToMeldAsync = _input.add_to_a_meld;
            _ai.DiscardClickedAsync = async () => await _input.discard_clicked();
            _ai.UndoClicked = _input.undo_clicked;

            // wire RenderingManager gear click → GameLogicV2 event path (AiManager pattern)
            _render.OnGearClicked = () =>
            {
                toggle_settings?.Invoke(this, EventArgs.Empty);
                _render.QueueSound(snd.beep);
            };
            _render.OnUndoClicked = _input.undo_clicked;
            _render.OnDrawFromShoe = async () => await _input.draw_from_shoe();

            // The state manager and the input manager both raise ScoreChanged and math_changed.
            // Both sources feed the same public event, so subscribers cannot tell which one fired.
            _stateScoreFwd = (s, e) => ScoreChanged?.Invoke(this, e);
            _stateMathFwd = (s, e) => math_changed?.Invoke(this, e);
            _inputMathFwd = (s, e) => math_changed?.Invoke(this, e);
            _inputScoreFwd = (s, e) => ScoreChanged?.Invoke(this, e);
            _inputToggleFwd = (s, e) => toggle_settings?.Invoke(this, e);
            _inputErrorFwd = (s, e) => Error?.Invoke(this, e);
            _inputMessageFwd = (s, e) => Message?.Invoke(this, e);

            _state.ScoreChanged += _stateScoreFwd;
            _state.math_changed += _stateMathFwd;
            _input.math_changed += _inputMathFwd;
            _input.ScoreChanged += _inputScoreFwd;
            _input.toggle_settings += _inputToggleFwd;
            _input.Error += _inputErrorFwd;
            _input.Message += _inputMessageFwd;
        }

        /// <summary>
        /// Builds a new flat list on every get by appending the layers in order. It allocates on
        /// each call and returns an empty list when there are no layers.
        /// </summary>
        public List<GO> gameObjects
        {
            get
            {
                List<GO> c = new List<GO>();
                foreach (var g in Layers)
                {
                    c.AddRange(g);
                }
                return c;
            }
        }

        /// <summary>
        /// Clears and refills the layers, so calling it again does not duplicate entries.
        /// </summary>
        public void LayersInit()
        {
            Layers.Clear();
            Layers.Add(background_go);
            Layers.Add(discard_go);
            Layers.Add(my_hand_go);
            // melds_go and them_melds_go are arrays of 12 lists each, so these two calls add 24
            // separate layers. That gives 29 layers in total.
            Layers.AddRange(melds_go); // melds_go and them_melds_go
            Layers.AddRange(them_melds_go);
            Layers.Add(end_of_round_go);
            Layers.Add(top_most_go);
        }
        /// <summary>
        /// Passes every layer to the renderer's update_go_list, then advances the input manager's
        /// idle animation once per tick.
        /// </summary>
        public void BehaviorsTick()
        {
            foreach (var l in Layers)
            {
                update_go_list(l);
            }
            _input.IdleAnimationTick();
        }

        public TableHandAndFoot mytable
        {
            get { return _state.mytable; }
            set { _state.mytable = value; }
        }

        public int player_num
        {
            get { return _state.player_num; }
            set { _state.player_num = value; }
        }

        public float dpi
        {
            get { return _render.dpi; }
            set { _render.dpi = value; }
        }

        public bool ai_mode
        {
            get { return _state.ai_mode; }
            set { _state.ai_mode = value; }
        }

      
        public bool diagnostic_mode { get; set; }

        public bool pecking
        {
            get { return _input.pecking; }
            set { _input.pecking = value; }
        }

        public bool pecking2
        {
            get { return _input.pecking2; }
            set { _input.pecking2 = value; }
        }

        public string mydisplay_name
        {
            get { return _state.mydisplay_name; }
            set { _state.mydisplay_name = value; }
        }

        public Color textColor { 
            get { return _input.textColor; } 
            set { _input.textColor = value; } 
        }

        public Guid pid
        {
            get { return _state.pid; }
            set { _state.pid = value; }
        }

        public int math_value
        {
            get { return _state.math_value; }
            set { _state.math_value = value; }
        }

        public int card_back_style
        {
            get { return _render.card_back_style; }
            set { _render.card_back_style = value; }
        }
      
        public bool reload_graphics
        {
            get { return _render.reload_graphics; }
            set { _render.reload_graphics = value; }
        }

        public List<GO> my_hand_go
        {
            get { return _state.my_hand_go; }
        }

        public List<GO> my_foot_go
        {
            get { return _state.my_foot_go; }
        }

        public List<GO> background_go
        {
            get { return _render.background_go; }
        }

        public List<GO>[] melds_go
        {
            get { return _state.melds_go; }
        }

        public List<GO>[] them_melds_go
        {
            get { return _state.them_melds_go; }
        }

        public List<GO> discard_go
        {
            get { return _state.discard_go; }
        }

        public List<GO> end_of_round_go
        {
            get { return _state.end_of_round_go; }
        }

        public List<GO> top_most_go
        {
            get { return _render.top_most_go; }
        }

        public List<GO> mouse_goes
        {
            get { return _render.mouse_goes; }
        }

        public List<Bitmap> bitmap_list
        {
            get { return _render.bitmap_list; }
         
        }

        public List<int> replacement_bitmaps
        {
            get { return _render.replacement_bitmaps; }
          
        }

        public List<snd> sound_que
        {
            get { return _render.sound_que; }
         
        }

        public object _lock_bitmaps
        {
            get { return _render._lock_bitmaps; }
        }

        public object _lock_sound_que
        {
            get { return _render._lock_sound_que; }
        }

        public AsyncLock RenderLock => _state.RenderLock;

        /// <summary>
        /// Has no await, so it runs to completion synchronously. GOsReset must come before the art
        /// and object loads so objects from an earlier load are cleared first.
        /// </summary>
        public async Task glogic_load()
        {
            _logger.LogDebug($"GOsLoad on instance {GetHashCode()} — count before clear = {_render.otherPlayerHandCount_GOs.Count}\n{Environment.StackTrace}");
            _render.GOsReset();

            _render.art_list_load_into_bitmap();
            _render.GOsLoad();

            // Art that fails to load is reported as one Error event listing every failed name, and
            // loading carries on instead of throwing.
            if (_render.LoadFailures.Count > 0)
            {
                string names = string.Join(Environment.NewLine, _render.LoadFailures);
                string msg = $"Some game art failed to load:{Environment.NewLine}{names}";
                Error?.Invoke(this, new ExceptionEventArgs(new InvalidOperationException(msg), msg));
            }

            _state.meld_ranks.Clear();
            // The 12 ranks fill indices 0–11, one per meld slot.
            _state.meld_ranks.AddRange(new int[] { 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 });

            for (int i = 0; i < 12; i++)
            {
                // Slot i sits at x = 322 + 100·i and y = 534. For example, i = 0 gives (322, 534)
                // and i = 11 gives (1422, 534).
                _render.meld_points[i] = new Point(278 + ((i * 100) + 44), 534);
            }

            _render.update_player_card_counts();
            _render.set_player_names();
            // player_num must be 0–3. Any other value makes the lookup return null, and reading
            // DisplayName then throws.
            var p = _state.player_num_to_player_table(player_num);
            _state.mydisplay_name = p.DisplayName;
        }

        public async Task GameReady()
        {
            await _input.GameReady();
        }

        public async Task turn_change(int Current_turn)
        {
            // The input manager processes the turn change first, so the AI sees the new current
            // turn when it decides whether to play.
            await _input.turn_change(Current_turn);
            await _ai.PlayNowAsync();
        }

        public async Task deal_a_round()
        {
            await _input.deal_a_round();
            // If we just dealt and it's our turn, ensure AI (if enabled) starts playing.
            if (_state.player_num == _state.currentTurnPlayer && _state.ai_mode)
            {
                await _ai.PlayNowAsync();
            }
        }

        public async Task RejoinGameAsync()
        {
            await _input.RejoinGameAsync();
            // PlayNowAsync plays only when the turn is this seat's and AI mode is on.
            await _ai.PlayNowAsync();
        }
       
        public void refresh_player_names()
        {
            _render.set_player_names();
        }

        public void player_clicking(int who_is_pecking)
        {
            _input.player_clicking(who_is_pecking);
        }

        // show Chatting
        public async Task show_chat(string who_sent, string msg)
        {
            await _input.ChatMessageShow(who_sent, msg);
        }

        public void SoundHandler(int my_int, int pnum)
        {
            _input.SoundHandler(my_int, pnum);
        }

        public async Task VoteRoundHandlerAsync(int pnum)
        {
            await _input.VoteRoundHandlerAsync(pnum);
        }

        public void elvis_left(string str)
        {
            _input.elvis_left(str);
        }

        public void AnimationTestDancer()
        {
            _input.AnimationTestDancer();
        }

        public void AnimationTestMooner()
        {
            _input.AnimationTestMooner();
        }
        public void AnimationTestIdle()
        {
            _input.AnimationTestIdle();
        }
        public void AnimationTestIdleBubble()
        {
            _input.AnimationTestIdleBubble();
        }
        public void AnimationTestIdleWave()
        {
            _input.AnimationTestIdleWave();
        }
        public void AnimationTestIdleCardDrop()
        {
            _input.AnimationTestIdleCardDrop();
        }
        public void AnimationTestIdleGlasses()
        {
            _input.AnimationTestIdleGlasses();
        }
        public void AnimationTestIdleHandAndFoot()
        {
            _input.AnimationTestIdleHandAndFoot();
        }   
        public void AnimationTestIdleShuffle()
        {
            _input.AnimationTestIdleShuffle();
        }
        public void AnimationTestIdleSleep()
        {
            _input.AnimationTestIdleSleep();
        }
        public void AnimationTestIdleStretch()
        {
            _input.AnimationTestIdleStretch();
        }
        public async Task mouse_was_clicked(Point mouse_pt)
        {
            await _input.mouse_was_clicked(mouse_pt);
        }

        public async Task add_to_a_meld(int meld_index)
        {
            await _input.add_to_a_meld(meld_index);
        }
        public async Task button_redeal_Click(bool anybody = false, bool endround = false)
        {
            await _input.button_redeal_Click(anybody);
        }

        public void update_go_list(IEnumerable<GO> go_list)
        {
            _render.update_go_list(go_list);
        }

        public void update_a_go(GO go)
        {
            _render.update_a_go(go);
        }

        public void update_score_bmp(Bitmap overlay)
        {
            _render.update_score_bmp(overlay);
        }

        public void update_score_summary_bmp(Bitmap overlay)
        { 
            _render.update_score_summary_bmp(overlay);
        }

        public void update_signal_r_status(float state)
        {
            _render.update_signal_r_status(state);
        }

        public void change_cardfronts(int frontstyle)
        {
           _render.change_cardfronts(frontstyle);
        }

        public void change_cardback(int backstyle)
        {
            _render.change_cardback(backstyle);
        }
        public void background_style_changed() {
            _render.background_style_changed(background_style);
        }
        public void total_all_points()
        {
            _state.total_all_points();
        }
        public void QueueSound(snd sound)
        {
            _render.QueueSound(sound);
        }

        public void set_my_hand_go_dest()
        {
            _render.set_my_hand_go_dest();
        }

        public List<GO> sort_cards(List<GO> cards)
        { 
            return _state.sort_cards(cards); 
        }

        /// <summary>
        /// Forwards to the server-sync manager and returns its tuple unchanged.
        /// </summary>
        public async Task<(List<int> cards, int index)> GetCards(int need)
        {
            return await _server.GetCardsAsync(need);
        }

        public Player player_num_to_player_table(int num)
        {
            return _state.player_num_to_player_table(num);
        }

        public async Task draw_from_shoe()
        {
            await _input.draw_from_shoe();
        }

        /// <summary>
        /// The forwarders and AI callbacks are removed before the managers reset, so this
        /// instance's subscribers stop receiving the managers' events. The renderer's click
        /// callbacks are left set.
        /// </summary>
        public void Dispose()
        {
            _state.ScoreChanged -= _stateScoreFwd;
            _state.math_changed -= _stateMathFwd;
            _input.math_changed -= _inputMathFwd;
            _input.ScoreChanged -= _inputScoreFwd;
            _input.toggle_settings -= _inputToggleFwd;
            _input.Error -= _inputErrorFwd;
            _input.Message -= _inputMessageFwd;
            _ai.AddToMeldAsync      = null;
            _ai.DiscardClickedAsync = null;
            _ai.UndoClicked         = null;
            _input.Reset();
            _ai.Reset();
            _state.Reset();
            _render.Reset();
        }
    }
}
