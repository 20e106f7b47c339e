/*
 * Round-trips a small model built in memory through bytes and a file. It also checks Initialize,
 * the copy constructor, Clone, the signature check, name truncation and FloatColor conversion.
 * Model starts from Initialize, so it already holds one bone and one frame-window node before its
 * own bone and node are added. Every loaded index below counts those entries.
 */
using System;
using System.Drawing;
using System.IO;
using PMDEditor;
using Xunit;

namespace VMDSpectrum.Tests
{
    public class PmdTests
    {
        static MMD_Pmd Model()
        {
            MMD_Pmd pmd = new MMD_Pmd();
            pmd.Initialize();
            pmd.Header.ModelName = "ミク";
            pmd.Header.Comment = "一行目\r\n二行目";

            MMD_Vertex vertex = new MMD_Vertex();
            vertex.Position = new Vector(1, 2, 3);
            vertex.Texture = new MMD_Vertex.TexturePosition(0.5f, 0.25f);
            vertex.Bone[1] = 1;
            vertex.Weight = 100;
            pmd.VertexList.Add(vertex);
            // One face of three indices, all pointing at the single vertex.
            pmd.FaceList.AddRange(new ushort[] { 0, 0, 0 });

            MMD_Material material = new MMD_Material();
            material.Diffuse.A = 0.5f;
            material.Shininess = 5;
            material.EdgeCount = 3;
            material.TextureFileName = "tex.bmp";
            pmd.MaterialList.Add(material);

            MMD_Bone bone = new MMD_Bone();
            bone.Name = "左足";
            // Parent 0 points at the bone that Initialize creates.
            bone.Parent = 0;
            bone.Position = new Vector(0, -1, 0);
            pmd.BoneList.Add(bone);

            MMD_IK ik = new MMD_IK();
            ik.IK = 1;
            ik.Weight = 0.5f;
            ik.BoneList.AddRange(new ushort[] { 0, 1 });
            pmd.IKList.Add(ik);

            MMD_Skin skin = new MMD_Skin();
            skin.Name = "あ";
            skin.VertexList.Add(new MMD_Skin.SkinVertex(0, new Vector(0, 0.1f, 0)));
            pmd.SkinList.Add(skin);
            pmd.FrameWindow.ExpressionList.Add(0);

            MMD_FrameWindow.FrameNode legs = new MMD_FrameWindow.FrameNode();
            legs.Name = "足";
            legs.BoneList.Add(1);
            pmd.FrameWindow.NodeList.Add(legs);
            return pmd;
        }

        [Fact]
        public void ModelSavedAsBytesLoadsBackTheSame()
        {
            MMD_Pmd source = Model();
            byte[] bytes = source.ToBytes();
            // ByteCount predicts the serialized length.
            Assert.Equal(source.ByteCount, bytes.Length);
            string path = TestFiles.NewPath(".pmd");
            File.WriteAllBytes(path, bytes);

            MMD_Pmd pmd = new MMD_Pmd();
            // Another program may hold the file open for reading.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                pmd.FromFile(path);
            }
            Assert.Equal("ミク", pmd.Header.ModelName);
            Assert.Equal("一行目\r\n二行目", pmd.Header.Comment);
            Assert.Equal(2f, pmd.VertexList[0].Position.Y);
            Assert.Equal(0.25f, pmd.VertexList[0].Texture.V);
            Assert.Equal(1, pmd.VertexList[0].Bone[1]);
            Assert.Equal(100, pmd.VertexList[0].Weight);
            Assert.Equal(3, pmd.FaceList.Count);
            Assert.Equal(0.5f, pmd.MaterialList[0].Diffuse.A);
            Assert.Equal(3u, pmd.MaterialList[0].EdgeCount);
            Assert.Equal("tex.bmp", pmd.MaterialList[0].TextureFileName);
            // The bone from Initialize comes first, so the added bone is index 1; that first bone
            // loads with parent -1.
            Assert.Equal(new[] { "センター", "左足" }, pmd.BoneList.ConvertAll(b => b.Name));
            Assert.Equal(-1, pmd.BoneList[0].Parent);
            Assert.Equal(-1f, pmd.BoneList[1].Position.Y);
            Assert.Equal(new ushort[] { 0, 1 }, pmd.IKList[0].BoneList);
            Assert.Equal(0.5f, pmd.IKList[0].Weight);
            Assert.Equal("あ", pmd.SkinList[0].Name);
            Assert.Equal(0.1f, pmd.SkinList[0].VertexList[0].Point.Y);
            Assert.Equal(new ushort[] { 0 }, pmd.FrameWindow.ExpressionList);
            // The loaded nodes are the one from Initialize, holding bone 0, and the added node,
            // holding bone 1.
            Assert.Equal(2, pmd.FrameWindow.NodeList.Count);
            Assert.Equal(new[] { 0 }, pmd.FrameWindow.NodeList[0].BoneList);
            Assert.Equal("足", pmd.FrameWindow.NodeList[1].Name);
            Assert.Equal(new[] { 1 }, pmd.FrameWindow.NodeList[1].BoneList);
            // Serializing the loaded model again gives the same bytes.
            Assert.Equal(bytes, pmd.ToBytes());
        }

        [Fact]
        public void InitializeGivesOneCentreBoneInOneGroup()
        {
            MMD_Pmd pmd = Model();
            pmd.Initialize();
            // Initialize also resets a filled model, leaving no vertices, one bone and one node
            // that holds it.
            Assert.Empty(pmd.VertexList);
            Assert.Equal("センター", pmd.BoneList[0].Name);
            Assert.Single(pmd.BoneList);
            Assert.Single(pmd.FrameWindow.NodeList);
            Assert.Equal(new[] { 0 }, pmd.FrameWindow.NodeList[0].BoneList);

            // With no bone assignment a default one is written, and it loads back as bone 0 in
            // group 0.
            pmd.FrameWindow.NodeList[0].BoneList.Clear();
            MMD_Pmd copy = new MMD_Pmd(pmd);
            Assert.Equal(new[] { 0 }, copy.FrameWindow.NodeList[0].BoneList);
        }

        [Fact]
        public void CopySharesNoListsAndAnotherKeyIsRefused()
        {
            MMD_Pmd source = Model();
            // Clone copies the nested lists too, so edits to the copy leave the source alone.
            MMD_Pmd copy = (MMD_Pmd)source.Clone();
            Assert.NotSame(source.VertexList, copy.VertexList);
            Assert.NotSame(source.IKList[0].BoneList, copy.IKList[0].BoneList);
            copy.BoneList[1].Name = "右足";
            copy.SkinList[0].VertexList.Clear();
            Assert.Equal("左足", source.BoneList[1].Name);
            Assert.Single(source.SkinList[0].VertexList);
            // Removing the copy's only morph vertex shortens its bytes by 16, which matches a
            // 4-byte index plus three 4-byte floats.
            Assert.Equal(source.ToBytes().Length, copy.ToBytes().Length + 16);

            byte[] bytes = source.ToBytes();
            // Changing the first signature byte makes FromBytes throw with the message checked
            // below.
            bytes[0] = (byte)'X';
            Exception e = Assert.ThrowsAny<Exception>(() => new MMD_Pmd().FromBytes(bytes, 0));
            Assert.Equal("PMDファイルではありません", e.Message);
        }

        [Fact]
        public void NamesKeepNineteenBytes()
        {
            MMD_Bone bone = new MMD_Bone();
            bone.Name = "abcdefghijklmnopqrstuvwxyz";
            // 19 of the 26 letters are kept.
            Assert.Equal("abcdefghijklmnopqrs", bone.Name);
        }

        [Fact]
        public void FloatColorConvertsToAndFromColor()
        {
            // 51 / 255 = 0.2.
            FloatColor color = new FloatColor(Color.FromArgb(255, 0, 51, 255));
            Assert.Equal(1f, color.Alpha);
            Assert.Equal(0f, color.Red);
            Assert.Equal(0.2f, color.Green, 6);
            Assert.Equal(1f, color.Blue);
            // Converting back gives the same Color. In the next check, 0.5 × 255 = 127.5 gives
            // 127, 2 × 255 clamps to 255, -1 gives 0, and 0.999 × 255 = 254.7 gives 254.
            Assert.Equal(Color.FromArgb(255, 0, 51, 255), color.ToColor());

            // Truncated, then clamped to 0..255.
            Assert.Equal(Color.FromArgb(127, 255, 0, 254), new FloatColor(0.5f, 2, -1, 0.999f).ToColor());
        }
    }
}
