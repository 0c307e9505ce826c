// The start's stand-in for the editor's scene files: each builder makes a scene's objects, named
// after the fields they fill, and fills the scripts' fields, prefabs and listeners.
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// These names are the ones Program.Main and SceneManager.LoadScene look up; adding a name
    /// twice keeps the later builder.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("TitleScene", Title);
        Engine.AddScene("GameScene", Game);
        Engine.AddScene("SyncScene", Sync);
        Engine.AddScene("DropdownSample", Dropdown);
    }

    static GameObject Obj(string name, Transform parent = null)
    {
        var o = new GameObject(name);
        o.transform.SetParent(parent);
        return o;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component, new() => Obj(name, parent).AddComponent<T>();

    // Fills each empty public or [SerializeField] field of an engine type with a new object named
    // after the field, under parent.
    static T Wire<T>(T script, Transform parent = null) where T : MonoBehaviour
    {
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // Skips private fields without [SerializeField], fields already set (so fields filled
            // by hand before Wire keep their value), and types outside the engine's assembly, such
            // as numbers and strings.
            if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(script) != null
                || f.FieldType.Assembly != typeof(GameObject).Assembly) continue;
            // Components are added through reflection because AddComponent is generic; other
            // engine types stay null.
            if (f.FieldType == typeof(GameObject)) f.SetValue(script, Obj(f.Name, parent));
            else if (f.FieldType == typeof(Transform)) f.SetValue(script, Obj(f.Name, parent).transform);
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
                f.SetValue(script, typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(f.FieldType).Invoke(Obj(f.Name, parent), null));
        }
        return script;
    }

    static void Title()
    {
        Add<GlobalData>("GlobalData");
        var ui = Add<TitleUIManager>("TitleUIManager");
        // These panels are set before Wire, so they stay roots instead of becoming children of
        // settingPanel.
        ui.startPanel = Obj("startPanel");
        ui.selectPanel = Obj("selectPanel");
        ui.detailPanel = Obj("detailPanel");
        // detailPanel starts hidden: its texts and cover can't be clicked or set, and its
        // behaviours don't wake, until something shows it.
        ui.detailPanel.SetActive(false);
        ui.settingPanel = Obj("settingPanel");
        Transform detail = ui.detailPanel.transform, settings = ui.settingPanel.transform;
        ui.coverViewer = Add<Image>("coverViewer", detail);
        ui.songTitleText = Add<TextMeshProUGUI>("songTitleText", detail);
        ui.descriptionText = Add<TextMeshProUGUI>("descriptionText", detail);
        // Every field that is still empty, the two sliders included, becomes a child of
        // settingPanel and is usable only while that panel is active.
        Wire(ui, settings);
        ui.volumeSlider.onValueChanged.AddListener(ui.OnVolumeSliderChangeed);
        ui.speedSlider.minValue = 1;
        ui.speedSlider.maxValue = 10;
        ui.speedSlider.onValueChanged.AddListener(ui.OnSpeedSliderChangeed);
        Add<Button>("syncButton", settings).onClick.AddListener(ui.GoToOffsetSettingScene);
        // exitButton is a root and stays reachable in every panel state, while syncButton works
        // only while settingPanel is shown.
        Add<Button>("exitButton").onClick.AddListener(ui.OnClickExit);

        var list = Add<SongListManager>("SongListManager");
        var scroller = list.scroller = Add<ContextFocusScroller>("ContextFocusScroller");
        scroller.scrollRect = Add<ScrollRect>("scrollRect", ui.selectPanel.transform);
        scroller.layoutGroup = Add<VerticalLayoutGroup>("contentPanel", scroller.scrollRect.transform);
        // The chain runs selectPanel, scrollRect, contentPanel; the cast to RectTransform holds
        // because every GameObject here is built with one.
        list.contentParent = scroller.contentPanel = (RectTransform)scroller.layoutGroup.transform;

        GameObject prefab = list.songItemPrefab = Engine.Prefab("SongItem");
        // SongItem's fields become children of the prefab, so each instance copies them, and
        // Instantiate redirects the click listener to each copy's own SongItem.
        var item = Wire(prefab.AddComponent<SongItem>(), prefab.transform);
        prefab.AddComponent<Button>().onClick.AddListener(item.OnClickItem);

        list.allSongs = Directory.GetFiles(Path.Combine(Application.dataPath, "Songs"), "*.json").OrderBy(f => f).Select(path =>
        {
            var song = ScriptableObject.CreateInstance<SongData>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(path), song);
            song.name = Path.GetFileNameWithoutExtension(path);
            return song;
        }).ToList();
    }

    static void Game()
    {
        Add<GlobalData>("GlobalData");
        var camera = Add<Camera>("targetCamera");
        camera.orthographic = true;
        camera.transform.position = new Vector3(0, 0, -10);
        // Conductor is wired first, so its musicSource exists before the loader shares it.
        var conductor = Wire(Add<Conductor>("Conductor"));
        var loader = Add<HybridAudioLoader>("HybridAudioLoader");
        var spawner = loader.spawner = Add<NoteSpawner>("NoteSpawner");
        loader.audioSource = conductor.musicSource;
        spawner.keyLaneAnchors = Enumerable.Range(0, 4).Select(i => Obj("keyLaneAnchors_" + i).transform).ToArray();
        // The key lanes sit at x = -3, -1, 1 and 3 (-3 + 2i), all at y = 8; the wheel lane sits at
        // x = 0.
        for (int i = 0; i < 4; i++) spawner.keyLaneAnchors[i].position = new Vector3(-3 + 2 * i, 8, 0);
        Wire(spawner);
        spawner.wheelLaneAnchor.position = new Vector3(0, 8, 0);
        foreach (GameObject warning in new[] { spawner.warningEffect_1, spawner.warningEffect_2, spawner.warningEffect_3, spawner.warningEffect_4 })
            warning.SetActive(false);

        var pool = Add<NotePoolManager>("NotePoolManager");
        // Each public GameObject field of the pool gets a prefab of the same name carrying a
        // SpriteRenderer and a Note.
        foreach (FieldInfo f in typeof(NotePoolManager).GetFields().Where(f => f.FieldType == typeof(GameObject)))
        {
            GameObject prefab = Engine.Prefab(f.Name);
            prefab.AddComponent<SpriteRenderer>();
            prefab.AddComponent<Note>();
            f.SetValue(pool, prefab);
        }
        Wire(Add<NoteManager>("NoteManager")).offsetSlider.minValue = -1;
        Wire(Add<GameManager>("GameManager"));
        Add<InputManager>("InputManager");
        var effects = Add<EffectManager>("EffectManager");
        effects.targetCamera = camera;
        effects.cameraTransform = camera.transform;
        effects.backgroundParticle = new[] { Add<ParticleSystem>("backgroundParticle") };
        // Wire creates globalVolume; its profile gets a Bloom that starts at minBloom, which show
        // reports as bloomIntensity.
        Wire(effects).globalVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        effects.globalVolume.profile.Add<Bloom>().intensity.value = effects.minBloom;
        Add<Restarter>("Restarter");
    }

    static void Sync()
    {
        Add<GlobalData>("GlobalData");
        var sync = Add<SyncManager>("SyncManager");
        sync.notePrefab = Engine.Prefab("SyncNote");
        sync.notePrefab.AddComponent<SyncNote>();
        // A silent clip of 441 zeroed samples at 44100 Hz, so 0.01 s long.
        sync.tickSound = AudioClip.Create("tickSound", 441, 1, 44100, false);
        Wire(sync);
        // Notes start at y = 9 and the hit line sits at y = -3, 12 units apart.
        sync.spawnPoint.position = new Vector3(0, 9, 0);
        sync.hitLine.position = new Vector3(0, -3, 0);
        sync.offsetSlider.minValue = -1;
    }

    static void Dropdown()
    {
        Add<GlobalData>("GlobalData");
        var sample = Wire(Add<DropdownSample>("DropdownSample"));
        // Found by name only because Wire has just created it from DropdownSample's field, and
        // Find needs it to be active.
        GameObject.Find("dropdownWithPlaceholder").GetComponent<TMP_Dropdown>().value = -1;
        Add<Button>("button").onClick.AddListener(sample.OnButtonClick);
    }
}
