/*
 * Fills the area of its BoxCollider2D with star instances from two prefabs, coloured and white.
 * Each star is given the area bounds and its timing values. The collider only marks the area and
 * is disabled before any stars are spawned.
 */
using UnityEngine;

public class FallingStarController : CacheMonoBehaviour
{
    public Object prefabColor;
    public int countColor;
    public float maxTimeColor;
    public Object prefabWhite;
    public int countWhite;
    public float maxTimeWhite;
    public bool canFlip;
    public int seed = 11;

    private void Start()
    {
        float minX = CacheBoxCollider2D.bounds.min.x;
        float minY = CacheBoxCollider2D.bounds.min.y;
        float maxX = CacheBoxCollider2D.bounds.max.x;
        float maxY = CacheBoxCollider2D.bounds.max.y;
        CacheBoxCollider2D.enabled = false;
        // Seeding UnityEngine.Random makes the layout repeat for the same seed. Coloured stars
        // draw their positions before white ones, so both sets depend on this order.
        Random.InitState(seed);

        CreateStarCollection(countColor, minX, maxX, minY, maxY, prefabColor, maxTimeColor);
        CreateStarCollection(countWhite, minX, maxX, minY, maxY, prefabWhite, maxTimeWhite);
    }

    private void CreateStarCollection(int count, float minX, float maxX, float minY, float maxY,
        Object prefab, float maxDeadTime)
    {
        //Создаем массив и временную переменную
        GameObject[] colors = new GameObject[count];
        // A value of -1 means the lifetime has not been read yet. It is taken from the first
        // instance's first animation clip and reused for every later star in this call.
        float livingTime = -1;
        //Заполняем массив объектами
        for (int i = 0; i < count; i++)
        {
            //Вычисляем координаты объекта в рамках массива
            Vector3 position = new Vector3(Random.Range(minX, maxX), Random.Range(minY, maxY), 0.0f);
            //Создаем объект
            GameObject obj = Instantiate(prefab, position, Quaternion.identity, this.CacheTransform) as GameObject;
            obj.name = prefab.name;
            //Получаем стандартное врем жизни для экземпляра
            if (livingTime < 0)
            {
                Animator animObj = obj.GetComponent<Animator>();
                livingTime = animObj.runtimeAnimatorController.animationClips[0].length;
            }
            //Получаем управляющий компонент
            ColorStarController script = obj.GetComponent<ColorStarController>();
            //Производим настройку экземпляра
            script.minX = minX;
            script.maxX = maxX;
            script.minY = minY;
            script.maxY = maxY;
            script.canFlip = canFlip;
            script.LivingTime = livingTime;
            script.MaxDeadTime = maxDeadTime;
            //Записываем объект в массив
            colors[i] = obj;
        }
    }
}
