using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Класс для прозрачности препятствий для камеры
/// Наследиться от компонента Camera
/// </summary>
public class CameraHideObject : MonoBehaviour
{
    /// <summary>
    /// Данные игроков
    /// </summary>
    class PlayerInfo
    {
        public Vector3 position; //Позиция игрока
        public CapsuleCollider collider; //коллайдер

        public PlayerInfo(Vector3 position, CapsuleCollider collider)
        {
            this.position = position;
            this.collider = collider;
        }
    }

    /// <summary>
    /// Данные о препятсвиях
    /// </summary>
    class BarrierInfo
    {
        public int lenght; //Количество шейдеров боксе
        public string[] shader; //Шейдеры
        public float[] alpha; //Канал альфа каждого шейдера

        public BarrierInfo(int lenght)
        {
            this.lenght = lenght;
            shader = new string[lenght];
            alpha = new float[lenght];
        }

        public Renderer renderer { get; set; }

        //Сравнение по рендереру
        public override bool Equals(object obj)
        {
            // Equality and hash go by renderer only, so Except, Contains and Remove match a
            // barrier found again in a later pass with the entry stored earlier.
            BarrierInfo item = obj as BarrierInfo;
            if (item == null)
                return false;

            return renderer.Equals(item.renderer);
        }

        public override int GetHashCode()
        {
            return renderer != null ? renderer.GetHashCode() : 0;
        }

    }

    //Игроки
    PlayerInfo[] players;
    //Препятсивия рендера
    List<BarrierInfo> barriers;
    //Временное хранилище данных о текущих препятсвиях
    List<BarrierInfo> tmpbarriers;

    //Количество игроков
    private int count;
    //Текущий игрок
    PlayerInfo currentPlayer;

    //Выделенные кейпсулы, для написания луча
    private Vector3 k1, k2, k3;
    private Vector3 centr;
    private float distance;

    //Камера с которой прозрачность
    private Camera mainCamera;
    //Максимальное расстояние дл атоходимости
    public float maxHideDistance = 40f;

    #region Поля

    /// <summary>
    /// Прозрачность(канал альфа)
    /// </summary>
    [Tooltip("Прозрачность(канал альфа)")]
    public float alpha = 0.2f;

    /// <summary>
    /// Включить прозрачность для камеры
    /// </summary>
    [Tooltip("Включить прозрачность для камеры")]
    public bool enable = true;
    #endregion

    //Получить компонент камеры
    void Awake()
    {
        mainCamera = GetComponent<Camera>();
    }

    // Use this for initialization
    void Start()
    {
        barriers = new List<BarrierInfo>();
        tmpbarriers = new List<BarrierInfo>();
        GetPlayers();
    }

    /// <summary>
    /// Функция для запуска или выключения режима прозрачности
    /// </summary>
    void Update()
    {
        if (!enable)
            return;
        DoWork();
    }

    /// <summary>
    /// Главная функция в который идет проверка игроков и препятсвий
    /// </summary>
    private void DoWork()
    {
        //проверка на наличае камеры
        if (mainCamera == null)
            return;
        //Так как проверка осущесвляется примерно кадое 1ый кадр, проверяем, не дошли ли мы до обработки всех игроков
        if (count <= 0)
        {
            // A pass ends here. Barriers gathered over all players are applied, then the list and
            // player positions are captured fresh. With N players a pass takes N+1 frames. With
            // none, this runs every frame on an empty list and restores everything.
            count = 0;
            UpdateVisible();
            tmpbarriers = new List<BarrierInfo>();
            GetPlayers();
        }
        //Проверка на наличии игроков 
        if (players.Length <= 0)
            return;
        //Проверка на правильность счетчика так как он уменьшается динамически
        if (count > players.Length - 1)
        {
            // Reached once every player is done; the next frame goes back to the reset above.
            count = 0;
            return;
        }
        // Only one player is cast per frame.
        currentPlayer = players[count];
        Hit();
        count++;
    }

    /// <summary>
    /// Запись позиций всех игроков
    /// </summary>
    private void GetPlayers()
    {
        //получаем всех игроков из сцены по тэгу
        GameObject[] sceneObjects = GameObject.FindGameObjectsWithTag("Player");
        players = new PlayerInfo[sceneObjects.Length];
        int i = 0;
        //В цикле проверяем у каждого, есть ли коллайдер Капсула и записываем данные о положении и коллайдере
        foreach (GameObject player in sceneObjects)
        {
            var collider = player.GetComponent(typeof(CapsuleCollider)) as CapsuleCollider;
            // Position is captured once per pass, so casts use it as it was when the pass began.
            // The collider may be null; Hit handles that.
            players[i++] = new PlayerInfo(player.transform.position, collider);
        }
    }


    /// <summary>
    /// Запуск проверка обработки для прозрачности
    /// </summary>
    void Hit()
    {
        //Проверка на наличие коллайдера и игрока
        if (currentPlayer == null || currentPlayer.collider == null)
        {
            currentPlayer = null;
            // DoWork increments this to 0, so the next frame ends the pass early and skips the
            // remaining players.
            count = -1;
            return;
        }
        //Проверка нужна ли проверка на растояние
        if ((mainCamera.transform.position - currentPlayer.position).magnitude > maxHideDistance)
            return;
        //Выделяем точки для капсулы
        k1 = currentPlayer.position + currentPlayer.collider.center + new Vector3(0, currentPlayer.collider.radius, 0) - currentPlayer.collider.transform.up * currentPlayer.collider.height * 0.5f;
        k2 = currentPlayer.position + currentPlayer.collider.center - new Vector3(0, currentPlayer.collider.radius, 0) + currentPlayer.collider.transform.up * currentPlayer.collider.height * 0.5f;
        k3 = currentPlayer.position + currentPlayer.collider.center;
        centr = mainCamera.WorldToScreenPoint(k3);
        // A screen point at depth 0 maps back onto the camera position, so the cast stops about
        // one radius short of the camera.
        distance = (k3 - mainCamera.ScreenToWorldPoint(new Vector3(centr.x, centr.y, 0))).magnitude - currentPlayer.collider.radius;
        //Создаем луч из капсула-луча с коллайдерами
        RaycastHit[] hits;
        // Only objects on the Default layer are hit.
        int mask1 = 1 << LayerMask.NameToLayer("Default");
        hits = Physics.CapsuleCastAll(k1, k2, currentPlayer.collider.radius, (mainCamera.transform.position - k3), distance, mask1);
        foreach (RaycastHit hit in hits)
        {
            // A group hides all of its renderers together, including ones the cast did not touch.
            var mg = hit.transform.GetComponent<CameraHideGroup>();
            if (mg != null)
            {
                foreach (var child in mg.GetChildren())
                {
                    addMeshRenderer(child);
                }
            }
            else
            {
                //проверка на препятствие
                var rend = hit.transform.GetComponent<Renderer>();
                addMeshRenderer(rend);
            }
        }
    }

    /// <summary>
    /// Добавление рендерера во временный список препятствий
    /// </summary>
    private void addMeshRenderer(Renderer rend)
    {
        if (rend != null)
        {
            //Временное решение, что бы не ставить на каждую ячейку группу или прописывать каждую в скрипте
            if (rend.name.Contains("Cell"))
                return;
            //Проверка на наличие элемента в списке сделана потому, что не хотелось итерировать каждый раз
            if (tmpbarriers.Find(x => x.renderer == rend) == null)
            {
                // Original shader name and alpha are recorded before anything is changed, so
                // UpdateVisible can put them back.
                int lenght = rend.materials.Length;
                BarrierInfo item = new BarrierInfo(lenght);
                tmpbarriers.Add(item);
                item.renderer = rend;
                for (int i = 0; i < lenght; i++)
                {
                    item.shader[i] = rend.materials[i].shader.name;
                    item.alpha[i] = rend.materials[i].color.a;
                }
            }
        }
    }

    /// <summary>
    /// Обновления шейдеров
    /// </summary>
    private void UpdateVisible()
    {
        Shader trans = Shader.Find("Transparent/Diffuse");
        // Only barriers not stored yet are switched. For one found again, the stored entry with
        // its first recorded values is the one kept.
        var mObj = tmpbarriers.Except(barriers).ToList();//Новые препятствия 
        foreach (BarrierInfo item in mObj)
        {
            if (item != null)
            {
                for (int i = 0; i < item.lenght; i++)
                {
                    item.renderer.materials[i].shader = trans;
                    Color color = item.renderer.materials[i].color;
                    color.a = this.alpha;
                    item.renderer.materials[i].color = color;
                }
            }
            if (!barriers.Contains(item))
                barriers.Add(item);
        }

        // Stored barriers not hit during the last pass get their recorded shader, looked up by
        // name, and alpha back, then are dropped.
        var aObj = barriers.Except(tmpbarriers).ToList(); //Препятствия которые больше прозрачны для камеры
        foreach (BarrierInfo item in aObj)
        {
            if (item != null)
            {
                for (int i = 0; i < item.lenght; i++)
                {
                    trans = Shader.Find(item.shader[i]);
                    item.renderer.materials[i].shader = trans;
                    Color color = item.renderer.materials[i].color;
                    color.a = item.alpha[i];
                    item.renderer.materials[i].color = color;
                }
            }
            barriers.Remove(item);
        }
    }
}
