namespace Base;
