/* Stand-in for User32.DLL under Mono on Linux, where Windows' User32 can't be had: the three calls
   that AdvancedImage makes, each done for real through Mono's own Windows Forms, which owns every
   window in this process. The mono program exports the embedding API used here. */
#include <stdint.h>
#include <mono/jit/jit.h>

typedef struct { int left, top, right, bottom; } RECT;

static MonoObject *Invoke(const char *className, const char *methodName, int argCount,
                          void *target, void **args)
{
    MonoImage *image = mono_image_loaded("System.Windows.Forms");
    MonoClass *klass = mono_class_from_name(image, "System.Windows.Forms", className);
    return mono_runtime_invoke(mono_class_get_method_from_name(klass, methodName, argCount),
                               target, args, NULL);
}

static unsigned int InvokeForHandle(const char *methodName, int argCount, void **args)
{
    return (unsigned int)*(intptr_t *)mono_object_unbox(Invoke("XplatUI", methodName, argCount, NULL, args));
}

unsigned int GetFocus(void)
{
    return InvokeForHandle("GetFocus", 0, NULL);
}

unsigned int SetParent(unsigned int child, unsigned int parent)
{
    intptr_t childHandle = child, parentHandle = parent;
    void *args[] = { &childHandle, &parentHandle };
    return InvokeForHandle("SetParent", 2, args);
}

int GetClientRect(unsigned int handle, RECT *rect)
{
    intptr_t controlHandle = handle;
    void *args[] = { &controlHandle };
    MonoObject *control = Invoke("Control", "FromHandle", 1, NULL, args);
    int *size = mono_object_unbox(Invoke("Control", "get_ClientSize", 0, control, NULL));
    rect->left = rect->top = 0;
    rect->right = size[0];
    rect->bottom = size[1];
    return 1;
}
