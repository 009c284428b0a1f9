/*
 * Stand-in for Rendering.dll, the game's native Direct3D renderer, which is not part of this
 * repository. It draws nothing. It exports every function that the game's DllImport lines name,
 * hands out ids per kind of object and takes them back, checks that loaded files exist below the
 * working directory, keeps light data, the camera and the viewport, and answers MousePick by
 * intersecting the ray through the mouse with a plane. With RENDERING_LOG set in the environment
 * it prints a line on stdout for each non-empty text set, each sound played and each camera
 * change. GetMeshVertices is its own addition: it lets the tests read back a mesh it was given.
 * Build: gcc -shared -fPIC -O2 -o libRendering.so Rendering.c -lm
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { float x, y; } Vec2;
typedef struct { float x, y, z; } Vec3;
typedef struct { float x, y, z, w; } Vec4;
typedef struct { float m[16]; } Matrix;
typedef struct { int x, y, width, height; } Rect;
typedef struct { Vec3 pos, normal; Vec2 tex; } Vertex;
typedef struct
{
    int type;
    Vec4 diffuse, specular, ambient;
    Vec3 position, direction;
    float range, attenuation0, attenuation1, attenuation2;
    int calculateShadowVolumes;
} LightData;

/* Ids of one kind: the lowest free one is handed out, and released ones come back. */
typedef struct { char *used; int capacity; } Pool;

static int take(Pool *p)
{
    int id;
    for (id = 0; id < p->capacity && p->used[id]; id++)
        ;
    if (id == p->capacity)
    {
        p->capacity = p->capacity ? p->capacity * 2 : 64;
        p->used = realloc(p->used, p->capacity);
        memset(p->used + id, 0, p->capacity - id);
    }
    p->used[id] = 1;
    return id;
}

static int valid(Pool *p, int id) { return id >= 0 && id < p->capacity && p->used[id]; }
static void give(Pool *p, int id) { if (valid(p, id)) p->used[id] = 0; }

/* Grows an array of per-id records so that index id fits. */
static void *fit(void *array, int *count, int id, size_t size)
{
    if (id < *count)
        return array;
    int n = id + 64;
    array = realloc(array, n * size);
    memset((char *)array + *count * size, 0, (n - *count) * size);
    *count = n;
    return array;
}

static Pool models, meshes, textures, shaders, sprites, texts, lights, sounds;
static LightData *lightData;
static int lightDataCount;
static char **textData;
static int textDataCount;
static char **soundFiles;
static int soundFileCount;
typedef struct { Vertex *vertices; int count; char *name; } MeshData;
static MeshData *meshData;
static int meshDataCount;

static int viewportWidth = 1024, viewportHeight = 768;
static Vec3 eye = { 0, 2, 0 }, lookAt = { 0, 0, 0 };
static int wireframe, samplerLow, clipFrustum, mipMapping, fullscreen, debugInfo;

static int logging(void) { return getenv("RENDERING_LOG") != NULL; }

/* UTF-16, as CharSet.Unicode strings arrive, to a new UTF-8 string. */
static char *utf8(const uint16_t *s)
{
    size_t n = 0, o = 0;
    while (s && s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            out[o++] = (char)c;
        else if (c < 0x800)
        {
            out[o++] = (char)(0xC0 | c >> 6);
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[o++] = (char)(0xE0 | c >> 12);
            out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            /* Two UTF-16 units, so the 6 bytes set aside for them hold these 4. */
            out[o++] = (char)(0xF0 | c >> 18);
            out[o++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

/* The path with backslashes read as slashes when it names a file below the working directory,
 * else NULL after a line on stderr. */
static char *existing(const uint16_t *path)
{
    char *p = utf8(path);
    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    struct stat st;
    if (p[0] == '/' || strstr(p, "..") || stat(p, &st) != 0 || !S_ISREG(st.st_mode))
    {
        fprintf(stderr, "Rendering: file not found: %s\n", p);
        free(p);
        return NULL;
    }
    return p;
}

/* Engine and window */
int InitializeEngine(void) { return 1; }
void ShutdownEngine(void) {}
void InitializeResources(void) {}
void DXUTRender3DEnvironment(void) {}
void DXUTCleanup3DEnvironment(int releaseSettings) { (void)releaseSettings; }
intptr_t DXUTCreateWindow(void *hWnd, const char *title, void *hInstance, void *hIcon, void *hMenu, int x, int y)
{
    return 0;
}
intptr_t DXUTCreateDevice(int windowed, int width, int height)
{
    fullscreen = !windowed;
    viewportWidth = width;
    viewportHeight = height;
    return 0;
}
intptr_t DXUTToggleFullScreen(void) { fullscreen = !fullscreen; return 0; }
/* WM_SIZE carries the new client size in lParam. */
intptr_t DXUTStaticWndProc(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    if (msg == 0x0005 && (lParam & 0xFFFF) && (lParam >> 16 & 0xFFFF))
    {
        viewportWidth = lParam & 0xFFFF;
        viewportHeight = lParam >> 16 & 0xFFFF;
    }
    return 0;
}
void SetRenderModeWireframe(int on) { wireframe = on; }
void SetRenderModeSamplerLow(int on) { samplerLow = on; }
void SetRenderModeClipFrustum(int on) { clipFrustum = on; }
void SetRenderModeMipMappingQuality(int quality) { mipMapping = quality; }
void SetEngineRenderDebugInfo(int render) { debugInfo = render; }
void BenchmarkingBeginPerformanceEvent(const uint16_t *name) {}
void BenchmarkingEndPerformanceEvent(void) {}
int64_t GetBackBufferWidth(void) { return viewportWidth; }
int64_t GetBackBufferHeight(void) { return viewportHeight; }

/* Camera and picking */
void SetCamera(Vec3 *e, Vec3 *l)
{
    int changed = memcmp(&eye, e, sizeof eye) || memcmp(&lookAt, l, sizeof lookAt);
    eye = *e;
    lookAt = *l;
    if (changed && logging())
    {
        printf("camera eye (%.2f, %.2f, %.2f) lookat (%.2f, %.2f, %.2f)\n", eye.x, eye.y, eye.z, lookAt.x, lookAt.y, lookAt.z);
        fflush(stdout);
    }
}

static Vec3 sub(Vec3 a, Vec3 b) { Vec3 r = { a.x - b.x, a.y - b.y, a.z - b.z }; return r; }
static float dot(Vec3 a, Vec3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static Vec3 cross(Vec3 a, Vec3 b)
{
    Vec3 r = { a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x };
    return r;
}
static Vec3 scaled(Vec3 a, float f) { Vec3 r = { a.x * f, a.y * f, a.z * f }; return r; }
static Vec3 normalized(Vec3 a) { float l = sqrtf(dot(a, a)); return l > 0 ? scaled(a, 1 / l) : a; }

/* The ray through the mouse position: left-handed look-at from eye to lookAt, up +Y, 45 degree
 * vertical field of view, viewport aspect. */
void CalcRayDir(Vec2 *mouse, Vec3 *origin, Vec3 *dir)
{
    Vec3 up = { 0, 1, 0 };
    Vec3 forward = normalized(sub(lookAt, eye));
    Vec3 right = normalized(cross(up, forward));
    if (dot(right, right) == 0)
        right = (Vec3){ 1, 0, 0 };
    Vec3 top = cross(forward, right);
    float t = tanf(22.5f * 3.14159265f / 180);
    float x = (2 * mouse->x / viewportWidth - 1) * t * viewportWidth / viewportHeight;
    float y = (1 - 2 * mouse->y / viewportHeight) * t;
    Vec3 d = { forward.x + right.x * x + top.x * y, forward.y + right.y * x + top.y * y, forward.z + right.z * x + top.z * y };
    *origin = eye;
    *dir = normalized(d);
}

int MousePick(Vec2 *mouse, Vec3 *planePos, Vec3 *planeUp, Vec3 *out)
{
    Vec3 origin, dir;
    CalcRayDir(mouse, &origin, &dir);
    float facing = dot(dir, *planeUp);
    if (fabsf(facing) < 1e-6f)
        return 0;
    float distance = dot(sub(*planePos, origin), *planeUp) / facing;
    if (distance < 0)
        return 0;
    out->x = origin.x + dir.x * distance;
    out->y = origin.y + dir.y * distance;
    out->z = origin.z + dir.z * distance;
    return 1;
}

/* Lights */
int CreateLight(void)
{
    int id = take(&lights);
    lightData = fit(lightData, &lightDataCount, id, sizeof(LightData));
    memset(&lightData[id], 0, sizeof(LightData));
    lightData[id].type = 1;
    return id;
}
void ReleaseLight(int id) { give(&lights, id); }
void GetLightData(int id, LightData *data) { if (valid(&lights, id)) *data = lightData[id]; }
void SetLightData(int id, LightData *data) { if (valid(&lights, id)) lightData[id] = *data; }

/* Meshes */
static int storeMesh(const Vertex *vertices, int count, char *name)
{
    int id = take(&meshes);
    meshData = fit(meshData, &meshDataCount, id, sizeof(MeshData));
    meshData[id].vertices = malloc(count * sizeof(Vertex) + 1);
    if (count > 0)
        memcpy(meshData[id].vertices, vertices, count * sizeof(Vertex));
    meshData[id].count = count;
    meshData[id].name = name;
    return id;
}
static int findMesh(const uint16_t *name)
{
    char *n = utf8(name);
    int found = -1;
    for (int id = 0; id < meshes.capacity && found < 0; id++)
        if (valid(&meshes, id) && meshData[id].name && strcmp(meshData[id].name, n) == 0)
            found = id;
    free(n);
    return found;
}
int LoadMeshFromVertices(const Vertex *vertices, int count, const uint16_t *name)
{
    return storeMesh(vertices, count, utf8(name));
}
int LoadMeshFromFile(const uint16_t *path)
{
    char *p = existing(path);
    return p ? storeMesh(NULL, 0, p) : -1;
}
int LoadMeshFromName(const uint16_t *name) { return findMesh(name); }
int CanLoadMeshFromName(const uint16_t *name) { return findMesh(name) >= 0; }
void ReleaseMesh(int id)
{
    if (!valid(&meshes, id))
        return;
    free(meshData[id].vertices);
    free(meshData[id].name);
    memset(&meshData[id], 0, sizeof(MeshData));
    give(&meshes, id);
}
void SetMeshTexture(int meshId, int texId) {}
/* Copies up to max vertices of a mesh and returns how many it holds, or -1 for no such mesh. */
int GetMeshVertices(int id, Vertex *out, int max)
{
    if (!valid(&meshes, id))
        return -1;
    memcpy(out, meshData[id].vertices, (max < meshData[id].count ? max : meshData[id].count) * sizeof(Vertex));
    return meshData[id].count;
}

/* Files by path */
static int load(Pool *pool, const uint16_t *path)
{
    char *p = existing(path);
    if (!p)
        return -1;
    free(p);
    return take(pool);
}
int LoadTexture(const uint16_t *path) { return load(&textures, path); }
void ReleaseTexture(int id) { give(&textures, id); }
int LoadShader(const uint16_t *path) { return load(&shaders, path); }
void ReleaseShader(int id) { give(&shaders, id); }

/* Sounds */
int CreateEngineSoundFromFile(const uint16_t *path)
{
    char *p = existing(path);
    if (!p)
        return -1;
    int id = take(&sounds);
    soundFiles = fit(soundFiles, &soundFileCount, id, sizeof(char *));
    soundFiles[id] = p;
    return id;
}
void ReleaseEngineSound(int id)
{
    if (!valid(&sounds, id))
        return;
    free(soundFiles[id]);
    soundFiles[id] = NULL;
    give(&sounds, id);
}
void PlayEngineSound(int id, int repeating)
{
    if (valid(&sounds, id) && logging())
    {
        printf("sound %d %s%s\n", id, soundFiles[id], repeating ? " (loop)" : "");
        fflush(stdout);
    }
}

/* Models */
int CreateModel(void) { return take(&models); }
void ReleaseModel(int id) { give(&models, id); }
void SetModelTransform(int id, Matrix transform) {}
void SetModelMesh(int id, int meshId) {}
void SetModelShadowMesh(int id, int meshId) {}
void SetModelShader(int id, int shaderId) {}
void SetModelShaderParamF(int id, const char *name, float value) {}
void SetModelShaderParam4F(int id, const char *name, float v1, float v2, float v3, float v4) {}
void SetModelShaderParamTexture(int id, const char *name, int texId) {}
void SetModelShaderParamBool(int id, const char *name, int value) {}
void SetModelCullingBoundingSphere(int id, Vec3 *position, float radius) {}
void SetModelCalculateShadow(int id, int shadow) {}
void SetModelRenderOpacity(int id, int opacity) {}

/* Sprites */
int CreateSprite(void) { return take(&sprites); }
void ReleaseSprite(int id) { give(&sprites, id); }
void SetSpriteTransform(int id, Matrix transform) {}
void SetSpriteColor(int id, Vec4 *color) {}
void SetSpriteTexture(int id, int texId) {}
void SetSpriteTextureRect(int id, Vec2 *location, Vec2 *size) {}

/* Texts */
int CreateUiText(void)
{
    int id = take(&texts);
    textData = fit(textData, &textDataCount, id, sizeof(char *));
    return id;
}
void ReleaseUiText(int id)
{
    if (!valid(&texts, id))
        return;
    free(textData[id]);
    textData[id] = NULL;
    give(&texts, id);
}
/* A text set again unchanged, as the game does each frame, is not printed again. */
void SetUiTextData(int id, const uint16_t *text)
{
    if (!valid(&texts, id))
        return;
    char *t = utf8(text);
    int same = textData[id] && strcmp(textData[id], t) == 0;
    free(textData[id]);
    textData[id] = t;
    if (same || !t[0] || !logging())
        return;
    /* One line a text: its lines are joined by " | ", leading line breaks dropped. */
    char *c = t;
    while (*c == '\n')
        c++;
    printf("text %d: ", id);
    for (; *c; c++)
        if (*c == '\n')
            fputs(" | ", stdout);
        else
            putchar(*c);
    putchar('\n');
    fflush(stdout);
}
void SetUiTextRect(int id, Rect *rect) {}
void SetUiTextFormat(int id, int format) {}
void SetUiTextColor(int id, Vec4 *color) {}
void SetUiTextFont(int id, const uint16_t *name, float size, int bold) {}
