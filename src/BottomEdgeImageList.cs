using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BottomEdgeImageList : MonoBehaviour
{
    public RectTransform canvasRect;          // Khu vực chứa các hình ảnh (thường là Canvas hoặc Panel cụ thể bên trong Canvas)
    public RectTransform imagePrefab;         // Prefab hình ảnh
    public GameObject textPrefab;
    public float spacing = 10f;               // Khoảng cách giữa các hình ảnh
    private RectTransform[] imageInstances;   // Lưu trữ các đối tượng hình ảnh

    // Hàm sắp xếp và thiết lập các hình ảnh
    public void ArrangeImages(Material[] imageMaterials, int[] counts, Color[] colors, int raise)
    {
        // Xóa các hình ảnh cũ nếu có
        if (imageInstances != null)
        {
            // Old icons are destroyed before rebuilding so repeated calls do not stack rows.
            foreach (var instance in imageInstances)
            {
                Destroy(instance.gameObject);
            }
        }

        // Tính toán kích thước của mỗi hình ảnh
        float imageSize = (canvasRect.rect.width / imageMaterials.Length) - spacing; // Tính kích thước dựa trên khoảng cách
        if(imageSize > 25f){
            imageSize = 25f;
        }
        // counts and colors are indexed in step with imageMaterials and must be at least as long.
        imageInstances = new RectTransform[imageMaterials.Length];

        // Tạo và đặt các hình ảnh vào khu vực canvasRect
        for (int i = 0; i < imageMaterials.Length; i++)
        {
            // Tạo đối tượng hình ảnh
            RectTransform newImageInstance = Instantiate(imagePrefab, canvasRect);
            imageInstances[i] = newImageInstance;

            // Thiết lập material cho hình ảnh
            Image img = newImageInstance.GetComponent<Image>();
            if (img == null)
            {
                img = newImageInstance.gameObject.AddComponent<Image>();
            }
            img.material = imageMaterials[i];
            img.color = colors[i];

            // Đặt kích thước hình ảnh
            float newSize = Mathf.Min(imagePrefab.rect.width, imageSize);
            newImageInstance.sizeDelta = new Vector2(newSize, newSize);

            // Thêm text con vào hình ảnh
            GameObject textInstance = Instantiate(textPrefab, newImageInstance);
            
            RectTransform textRect = textInstance.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;
            textRect.localScale = Vector3.one;
        
            // Gán giá trị và kích thước cho text
            TextMeshProUGUI tmpText = textInstance.GetComponent<TextMeshProUGUI>();
            tmpText.fontSize = newSize / 2.5f;    // Kích thước chữ tự động theo hình ảnh
            tmpText.text = counts[i].ToString(); // Thiết lập số lượng

            // Shifts the number 8 units left of the icon's centre after stretching it to fill the
            // icon.
            textRect.anchoredPosition += new Vector2(-8, 0);

            // Đặt hình ảnh ở mép dưới cùng của canvasRect
            canvasRect.anchorMin = new Vector2(0, 0);    // Anchor ở góc dưới trái
            canvasRect.anchorMax = new Vector2(1, 0);    // Anchor kéo dài toàn chiều rộng ở phía dưới
            canvasRect.pivot = new Vector2(0.5f, 0);     // Pivot ở giữa phía dưới

            // Đặt vị trí cho hình ảnh trong canvasRect
            float xPos = -((newSize * imageMaterials.Length + spacing * (imageMaterials.Length - 1)) / 2) + (newSize / 2) + (i * (newSize + spacing)); // Vị trí theo trục x
            float yPos = -canvasRect.rect.height / 2 + newSize / 2; // Đặt gần mép dưới
            // Only the icon whose index equals raise is lifted 10 units; a raise outside the range
            // lifts none.
            newImageInstance.anchoredPosition = new Vector2(xPos, yPos + (raise == i ? 10 : 0 ));
        }
    }
}
