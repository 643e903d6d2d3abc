using UnityEngine;

/// <summary>
/// Type 0 means empty; every voxel starts as 0 with no mold, and blockCount starts at 0 to match.
/// </summary>
public class Chunk
{
    public class VoxelData
    {
        public int type;
        public int moldCount;
        public bool isMold;
    }

    public Vector3Int chunkCoord;  // Tọa độ của chunk trong thế giới
    public VoxelData[,,] voxels;     // Mảng dữ liệu khối trong chunk
    public bool isLoaded;          // Trạng thái đã được tải hay chưa
    public int blockCount;
    public Vector3Int chunkSize;

    public Chunk(Vector3Int chunkCoord, Vector3Int chunkSize)
    {
        this.chunkCoord = chunkCoord;
        this.chunkSize = chunkSize;
        this.voxels = new VoxelData[chunkSize.x, chunkSize.y, chunkSize.z];
        for (int i = 0; i < chunkSize.x; i++)
        {
            for (int j = 0; j < chunkSize.y; j++)
            {
                for (int k = 0; k < chunkSize.z; k++)
                {
                    voxels[i, j, k] = new VoxelData();
                    voxels[i, j, k].type = 0;
                    voxels[i, j, k].moldCount = 0;
                    voxels[i, j, k].isMold = false;
                }
            }
        }
    }

    // Kiểm tra xem vị trí có thuộc phạm vi chunk hay không
    public bool IsWithinBounds(Vector3Int localPos)
    {
        return localPos.x >= 0 && localPos.x < chunkSize.x &&
               localPos.y >= 0 && localPos.y < chunkSize.y &&
               localPos.z >= 0 && localPos.z < chunkSize.z;
    }

    // Thiết lập một khối trong chunk
    public void SetVoxel(Vector3Int localPos, int blockType)
    {
        // Positions outside the chunk are ignored silently.
        if (IsWithinBounds(localPos))
        {
            // blockCount tracks non-zero voxels, so it changes only when a voxel crosses between
            // empty and filled; setting the same kind twice leaves it unchanged.
            if(blockType == 0 && voxels[localPos.x, localPos.y, localPos.z].type != 0)
            {
                blockCount--;
            }
            if(blockType != 0 && voxels[localPos.x, localPos.y, localPos.z].type == 0)
            {
                blockCount++;
            }
            voxels[localPos.x, localPos.y, localPos.z].type = blockType;
        }
    }

    // Lấy loại khối tại một vị trí trong chunk
    public int GetVoxel(Vector3Int localPos)
    {
        // Positions outside the chunk read as empty type 0 instead of throwing.
        if (!IsWithinBounds(localPos)) return 0;
        return voxels[localPos.x, localPos.y, localPos.z].type;
    }

    /// <summary>
    /// Unlike GetVoxel this does no bounds check, so an outside position throws.
    /// </summary>
    public VoxelData GetVoxelData(Vector3Int localPos)
    {
        return voxels[localPos.x, localPos.y, localPos.z];
    }
}
