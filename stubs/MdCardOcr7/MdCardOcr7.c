/* Stand-in for MdCardOcr7.dll, the business-card OCR engine that AboutMediaDrive (MdCardOcr7.cs) calls by P/Invoke.
 * It exports the entry points the code calls, with UTF-16 strings and 4-byte BOOLs as declared there. It recognises
 * nothing: for an image "x.jpg" it reads "x.txt" beside the image, which stands for what the engine would recognise
 * (lines "FamilyName=山田", UTF-8, keys named as OcrResultValue's properties), and writes the engine's 43-line result
 * text (one value per line, in the engine's field order) to the given output file or to "<output dir>/x.jpg.txt".
 * Build: gcc -shared -fPIC -o libMdCardOcr7.so MdCardOcr7.c (007's csproj does it); Mono finds it for "MdCardOcr7.dll". */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static const char *fields[43] = {"FullName", "FullNameKana", "FamilyName", "FamilyNameKana", "FirstName",
    "FirstNameKana", "Company", "CompanyKana", "Organization", "Post", "ZipCode1", "FullAddress1", "Prefecture1",
    "City1", "Address1", "Building1", "Phone1", "Fax1", "ZipCode2", "FullAddress2", "Prefecture2", "City2", "Address2",
    "Building2", "Phone2", "Fax2", "Email", "WebSite", "MobilePhone", "SkypeID1", "SkypeID2", "ZipCode3",
    "FullAddress3", "Prefecture3", "City3", "Address3", "Building3", "Phone3", "Fax3", "SkypeID3", "Country1",
    "Country2", "Country3"};
static int initialized;
static short cardCount;
static char outputDir[1024], resultPath[1280], imagePath[1024];

/* Converts between UTF-16LE (the caller's strings) and UTF-8 (the file system); out gets a terminating zero. */
static void convert(const char *to, const char *from, const char *in, size_t inBytes, char *out, size_t outBytes)
{
    iconv_t cd = iconv_open(to, from);
    char *src = (char *)in, *dst = out;
    size_t left = outBytes - 4;
    iconv(cd, &src, &inBytes, &dst, &left);
    iconv_close(cd);
    memset(dst, 0, 4);
}

static void fromUtf16(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    while (s && s[n]) n++;
    convert("UTF-8", "UTF-16LE", (const char *)s, n * 2, out, size);
}

static void toUtf16(const char *s, uint32_t length, uint16_t *out)
{
    if (length > 0) convert("UTF-16LE", "UTF-8", s, strlen(s), (char *)out, length * 2);
}

int InitOcr(const uint16_t *rcgDic, const uint16_t *aiDic, const uint16_t *userDic, const uint16_t *rubyDic) { initialized = 1; return 0; }
void ExitOcr(void) { initialized = 0; cardCount = 0; }
void SetAutoRotation(int32_t value) {}
void SetAutoSlopeCorrection(int32_t value) {}
void SetReadFileFromCamera(int32_t value) {}
void SetCameraImageEnhancement(int32_t value) {}
void SetDividePict(int32_t value) {}
void SetAddressRevision(int32_t value) {}
int32_t SetOutputPath(const uint16_t *path) { fromUtf16(path, outputDir, sizeof outputDir); return 1; }
short GetCardResultCount(void) { return cardCount; }
void GetCardResultFilePathName2(int card, uint32_t length, uint16_t *path) { toUtf16(card < cardCount ? resultPath : "", length, path); }
void GetCardCorrectedPictPathName(int card, uint32_t length, uint16_t *path) { toUtf16(card < cardCount ? imagePath : "", length, path); }

int RcgCard(const uint16_t *source, const uint16_t *output, int language)
{
    char textPath[1040], line[1024], values[43][1024] = {{0}};
    cardCount = 0;
    if (!initialized) return -1002;                          /* MOCRERR_NOTINITIALIZED */
    fromUtf16(source, imagePath, sizeof imagePath);
    FILE *image = fopen(imagePath, "rb");
    if (!image) return -1101;                                /* MOCRERR_LOADIMAGE */
    fclose(image);
    const char *name = strrchr(imagePath, '/') ? strrchr(imagePath, '/') + 1 : imagePath;
    const char *dot = strrchr(name, '.');
    snprintf(textPath, sizeof textPath, "%.*s.txt", (int)(dot ? dot - imagePath : (long)strlen(imagePath)), imagePath);
    FILE *text = fopen(textPath, "r");
    if (!text) return -1104;                                 /* MOCRERR_RECOGNIZE: nothing recognised */
    while (fgets(line, sizeof line, text)) {
        char *eq = strchr(line, '=');
        if (!eq) continue;
        *eq = 0;
        for (int i = 0; i < 43; i++)
            if (strcmp(line, fields[i]) == 0)
                snprintf(values[i], sizeof values[i], "%.*s", (int)strcspn(eq + 1, "\r\n"), eq + 1);
    }
    fclose(text);
    if (output) fromUtf16(output, resultPath, sizeof resultPath);
    else snprintf(resultPath, sizeof resultPath, "%s/%s.txt", outputDir[0] ? outputDir : ".", name);
    FILE *result = fopen(resultPath, "w");
    if (!result) return -1106;                               /* MOCRERR_OUTPUTRESULT */
    for (int i = 0; i < 43; i++) fprintf(result, "%s\n", values[i]);
    fclose(result);
    cardCount = 1;
    return 0;
}
