using System;
using System.Collections.Generic;
using System.Reflection;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zendazo.Runtime
{
    /// <summary>
    /// Instructions of a broox code block: an opcode byte, then its operands as flex ints (a
    /// number constant as 8 bytes). Jump targets are offsets from the start of the block.
    /// </summary>
    public enum OpCode : byte
    {
        Nop = 0,
        PushUndefined = 1,
        PushTrue = 2,
        PushFalse = 3,
        /// <summary>8-byte double</summary>
        PushNumber = 4,
        /// <summary>string index</summary>
        PushString = 5,
        /// <summary>name: push the variable's value</summary>
        Load = 6,
        /// <summary>name: pop a value and assign it</summary>
        Store = 7,
        Pop = 8,
        Dup = 9,
        /// <summary>name: pop object, push its member</summary>
        GetMember = 10,
        /// <summary>name: pop value, pop object, set the member</summary>
        SetMember = 11,
        /// <summary>pop subscript, pop object, push the item</summary>
        GetSubscript = 12,
        /// <summary>pop value, pop subscript, pop object, set the item</summary>
        SetSubscript = 13,
        /// <summary>count, then per argument 0 (positional) or name index + 1: pop the arguments,
        /// pop the callee, push the result</summary>
        Call = 14,
        /// <summary>operator byte (BinaryOp): pop right, pop left, push the result</summary>
        Binary = 15,
        /// <summary>operator byte (UnaryOp)</summary>
        Unary = 16,
        /// <summary>target</summary>
        Jump = 17,
        /// <summary>target: pop, jump when false</summary>
        JumpIfFalse = 18,
        /// <summary>target: pop, jump when true</summary>
        JumpIfTrue = 19,
        /// <summary>pop the result and leave the block</summary>
        Return = 20,
        /// <summary>count: pop the items, push a list</summary>
        MakeList = 21,
        /// <summary>count: pop key/value pairs, push a map</summary>
        MakeMap = 22,
        /// <summary>count: pop the items, push a tuple</summary>
        MakeTuple = 23,
        /// <summary>function index: push a function closed over the current scope</summary>
        MakeFunction = 24,
        /// <summary>code index: push an equation of the code in the current scope</summary>
        MakeEquation = 25,
        /// <summary>constructor method index, count: pop the arguments, push the new object; with
        /// no arguments its parameters are filled from the scope, the context and the context's
        /// dependencies</summary>
        New = 26,
        /// <summary>static method index, count: pop the arguments, push the result</summary>
        CallStatic = 27,
        /// <summary>line number of the following instructions</summary>
        Line = 28,
        /// <summary>scope index: run the following instructions in a new child scope</summary>
        EnterScope = 29,
        LeaveScope = 30,
        /// <summary>pop an enumerable, push its enumerator</summary>
        GetEnumerator = 31,
        /// <summary>target: peek the enumerator; when it has no next item pop it and jump</summary>
        MoveNextOrJump = 32,
        /// <summary>peek the enumerator, push its current item</summary>
        Current = 33,
        /// <summary>pop an item, add it to the list below it on the stack</summary>
        AddToList = 34,
        /// <summary>name: pop a value, set the [ZendazoProperty] of that name on the element below
        /// it on the stack (an equation is handed over as it is, so the element follows it)</summary>
        SetProperty = 35,
        /// <summary>0 or name index + 1: pop a child element, hand it to the [ZendazoChildObject]
        /// method of the element below it that takes children of that name</summary>
        AddChild = 36,
    }

    public enum BinaryOp : byte
    {
        Add, Sub, Mul, Div, Mod, Eq, Ne, Lt, Gt, Le, Ge, BitAnd, BitOr, Xor, Shl, Shr
    }

    public enum UnaryOp : byte
    {
        Neg, Not, BitNot
    }

    /// <summary>
    /// Runs broox code blocks on a stack of values. While an equation is given, every variable,
    /// object member and equation the code reads is recorded as something the equation depends on.
    /// </summary>
    public class Interpreter
    {
        private readonly BrooContext _cx;

        public Interpreter(BrooContext cx)
        {
            _cx = cx;
        }

        public Value Run(Scope scope, BrooxCode code, ArgList args, string name)
        {
            return Run(scope, code, args, name, null);
        }

        public Value Run(Scope scope, BrooxCode code, ArgList args, string name, Equation eq)
        {
            var bytes = code.Loader.BrooxBytes;
            var loader = code.Loader;
            var stack = new Stack<Value>();
            int start = code.Ptr, end = code.Ptr + code.Length;
            int pos = start, ip = start, line = 0;

            try
            {
                while (pos < end)
                {
                    ip = pos;
                    var op = (OpCode)bytes[pos++];
                    switch (op)
                    {
                        case OpCode.Nop:
                            break;
                        case OpCode.PushUndefined:
                            stack.Push(Value.UndefinedValue);
                            break;
                        case OpCode.PushTrue:
                            stack.Push(Value.TrueValue);
                            break;
                        case OpCode.PushFalse:
                            stack.Push(Value.FalseValue);
                            break;
                        case OpCode.PushNumber:
                            stack.Push(Value.Make(BinaryHelper.ReadDouble(bytes, ref pos)));
                            break;
                        case OpCode.PushString:
                            stack.Push(Value.Make(loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos))));
                            break;
                        case OpCode.Load:
                        {
                            var v = scope.Get(loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos)), eq);
                            if (v is Equation veq)
                            {
                                if (eq != null)
                                    eq.DependOn(veq);
                                v = veq.Evaluate();
                            }
                            stack.Push(v);
                            break;
                        }
                        case OpCode.Store:
                            scope.Assign(loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos)), stack.Pop());
                            break;
                        case OpCode.Pop:
                            stack.Pop();
                            break;
                        case OpCode.Dup:
                            stack.Push(stack.Peek());
                            break;
                        case OpCode.GetMember:
                        {
                            var member = loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos));
                            var obj = stack.Pop();
                            Watch(eq, obj);
                            stack.Push(_cx.Binding.GetMember(obj, member, eq != null));
                            break;
                        }
                        case OpCode.SetMember:
                        {
                            var member = loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos));
                            var val = stack.Pop();
                            var obj = stack.Pop();
                            _cx.Binding.SetMember(obj, member, val);
                            _cx.NotifyChanged(obj.GetObject());
                            break;
                        }
                        case OpCode.GetSubscript:
                        {
                            var sub = stack.Pop();
                            var obj = stack.Pop();
                            Watch(eq, obj);
                            stack.Push(_cx.Binding.GetSubscript(obj, sub));
                            break;
                        }
                        case OpCode.SetSubscript:
                        {
                            var val = stack.Pop();
                            var sub = stack.Pop();
                            var obj = stack.Pop();
                            _cx.Binding.SetSubscript(obj, sub, val);
                            _cx.NotifyChanged(obj.GetObject());
                            break;
                        }
                        case OpCode.Call:
                        {
                            int count = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            var argnames = new string[count];
                            for (int i = 0; i < count; i++)
                            {
                                int n = BinaryHelper.ReadFlexInt(bytes, ref pos);
                                argnames[i] = n == 0 ? null : loader.GetString(n - 1);
                            }
                            var callargs = PopArgs(stack, argnames);
                            var callee = stack.Pop();
                            stack.Push(_cx.Binding.Call(callee, callargs, eq, scope));
                            break;
                        }
                        case OpCode.Binary:
                        {
                            var right = stack.Pop();
                            var left = stack.Pop();
                            stack.Push(Binary((BinaryOp)bytes[pos++], left, right));
                            break;
                        }
                        case OpCode.Unary:
                            stack.Push(Unary((UnaryOp)bytes[pos++], stack.Pop()));
                            break;
                        case OpCode.Jump:
                            pos = start + BinaryHelper.ReadFlexInt(bytes, ref pos);
                            break;
                        case OpCode.JumpIfFalse:
                        {
                            int target = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            if (!stack.Pop().GetBoolean())
                                pos = start + target;
                            break;
                        }
                        case OpCode.JumpIfTrue:
                        {
                            int target = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            if (stack.Pop().GetBoolean())
                                pos = start + target;
                            break;
                        }
                        case OpCode.Return:
                            return stack.Pop();
                        case OpCode.MakeList:
                        {
                            var items = PopValues(stack, BinaryHelper.ReadFlexInt(bytes, ref pos));
                            stack.Push(Value.Make(new ZendazoList(items)));
                            break;
                        }
                        case OpCode.MakeMap:
                        {
                            int count = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            var keys = new Value[count];
                            var vals = new Value[count];
                            for (int i = count - 1; i >= 0; i--)
                            {
                                vals[i] = stack.Pop();
                                keys[i] = stack.Pop();
                            }
                            stack.Push(Value.Make(new ZendazoMap(keys, vals)));
                            break;
                        }
                        case OpCode.MakeTuple:
                            stack.Push(Value.Make(new ZendazoTuple(PopValues(stack, BinaryHelper.ReadFlexInt(bytes, ref pos)))));
                            break;
                        case OpCode.MakeFunction:
                            stack.Push(new Function(_cx, scope, loader.GetFunction(BinaryHelper.ReadFlexInt(bytes, ref pos))));
                            break;
                        case OpCode.MakeEquation:
                            stack.Push(new Equation(_cx, scope, loader.GetCode(BinaryHelper.ReadFlexInt(bytes, ref pos))));
                            break;
                        case OpCode.New:
                        {
                            var meth = loader.GetMethodRef(BinaryHelper.ReadFlexInt(bytes, ref pos)).Method;
                            int count = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            if (count == 0 && meth.GetParameters().Length > 0)
                                stack.Push(_cx.Binding.InvokeConstructorStatic(meth, scope, _cx));
                            else
                                stack.Push(_cx.Binding.MakeDynamic(((ConstructorInfo)meth).Invoke(CoerceArgs(meth, PopValues(stack, count)))));
                            break;
                        }
                        case OpCode.CallStatic:
                        {
                            var meth = loader.GetMethodRef(BinaryHelper.ReadFlexInt(bytes, ref pos)).Method;
                            int count = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            stack.Push(_cx.Binding.MakeDynamic(meth.Invoke(null, CoerceArgs(meth, PopValues(stack, count)))));
                            break;
                        }
                        case OpCode.Line:
                            line = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            break;
                        case OpCode.EnterScope:
                            scope = new Scope(_cx, scope, loader.GetScope(BinaryHelper.ReadFlexInt(bytes, ref pos)), false);
                            break;
                        case OpCode.LeaveScope:
                            scope = scope.Parent;
                            break;
                        case OpCode.GetEnumerator:
                        {
                            var e = stack.Pop();
                            Watch(eq, e);
                            stack.Push(_cx.Binding.EnumerableGetEnumerator(e));
                            break;
                        }
                        case OpCode.MoveNextOrJump:
                        {
                            int target = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            if (!_cx.Binding.EnumeratorMoveNext(stack.Peek()))
                            {
                                stack.Pop();
                                pos = start + target;
                            }
                            break;
                        }
                        case OpCode.Current:
                            stack.Push(_cx.Binding.EnumeratorGetCurrent(stack.Peek()));
                            break;
                        case OpCode.AddToList:
                        {
                            var item = stack.Pop();
                            _cx.Binding.AddToZendazoList(stack.Peek().GetObject(), item);
                            break;
                        }
                        case OpCode.SetProperty:
                        {
                            var prop = loader.GetString(BinaryHelper.ReadFlexInt(bytes, ref pos));
                            var val = stack.Pop();
                            SetProperty(stack.Peek(), prop, val);
                            break;
                        }
                        case OpCode.AddChild:
                        {
                            int n = BinaryHelper.ReadFlexInt(bytes, ref pos);
                            var child = stack.Pop();
                            AddChild(stack.Peek().GetObject(), n == 0 ? null : loader.GetString(n - 1), child.GetDynamicValue());
                            break;
                        }
                        default:
                            throw new InvalidBrooxException("unknown opcode " + (int)op);
                    }
                }
                return stack.Count > 0 ? stack.Pop() : Value.UndefinedValue;
            }
            catch (BrooScriptException bse)
            {
                bse.StackFrames.Add(new BrooStackFrame { File = code.File, Line = line, CodePtr = code.Ptr, Offset = ip - start, Name = name });
                throw;
            }
            catch (Exception e) when (!(e is InvalidBrooxException))
            {
                var bse = new BrooScriptException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                bse.StackFrames.Add(new BrooStackFrame { File = code.File, Line = line, CodePtr = code.Ptr, Offset = ip - start, Name = name });
                throw bse;
            }
        }

        /// <summary>
        /// An equation that reads a member of an object is told when the object changes.
        /// </summary>
        private static void Watch(Equation eq, Value obj)
        {
            if (eq != null && !(obj is Equation))
                eq.DependOnObject(obj.GetDynamicValue());
        }

        /// <summary>
        /// The element's property marked [ZendazoProperty(name)] takes an equation itself and any
        /// other value as its host value (converted to the attribute's Type when it names one). An
        /// element without such a property has the member set through the binding.
        /// </summary>
        private void SetProperty(Value element, string name, Value val)
        {
            var obj = element.GetObject();
            foreach (var pi in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attr = pi.GetCustomAttribute<ZendazoPropertyAttribute>(true);
                if (attr == null || attr.XmlName != name || !pi.CanWrite)
                    continue;
                object hostval;
                if (val is Equation)
                    hostval = val;
                else if (attr.Type != null)
                    hostval = _cx.Binding.CoerceValue(val, attr.Type);
                else
                    hostval = _cx.Binding.CoerceValue(val, pi.PropertyType);
                pi.SetValue(obj, hostval);
                return;
            }
            _cx.Binding.SetMember(element, name, val);
        }

        /// <summary>
        /// Hands the child to the parent's [ZendazoChildObject] method for its element name, or
        /// to the one without a name whose parameter takes the child.
        /// </summary>
        private static void AddChild(object parent, string name, object child)
        {
            MethodInfo fallback = null;
            foreach (var mi in parent.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var attr = mi.GetCustomAttribute<ZendazoChildObjectAttribute>(true);
                var ps = mi.GetParameters();
                if (attr == null || ps.Length != 1)
                    continue;
                if (name != null && attr.XmlName == name)
                {
                    mi.Invoke(parent, new[] { child });
                    return;
                }
                if (attr.XmlName == null && fallback == null && (child == null || ps[0].ParameterType.IsInstanceOfType(child)))
                    fallback = mi;
            }
            if (fallback == null)
                throw new BrooRuntimeException(string.Format("{0} takes no child {1}", parent.GetType(), name ?? child?.GetType().ToString()));
            fallback.Invoke(parent, new[] { child });
        }

        private static Value[] PopValues(Stack<Value> stack, int count)
        {
            var values = new Value[count];
            for (int i = count - 1; i >= 0; i--)
                values[i] = stack.Pop();
            return values;
        }

        private static ArgList PopArgs(Stack<Value> stack, string[] names)
        {
            var values = PopValues(stack, names.Length);
            var args = new ArgList(names.Length);
            for (int i = 0; i < names.Length; i++)
                args.Push(names[i], values[i]);
            return args;
        }

        private object[] CoerceArgs(MethodBase meth, Value[] values)
        {
            var parameters = meth.GetParameters();
            var targ = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                targ[i] = i < values.Length ? _cx.Binding.CoerceValue(values[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
            return targ;
        }

        /// <summary>
        /// + joins strings when either side is a string and adds numbers otherwise; the other
        /// arithmetic works on numbers, the bit operators on 32-bit integers, and comparisons
        /// follow the runtime's loose equality and numeric ordering.
        /// </summary>
        public static Value Binary(BinaryOp op, Value left, Value right)
        {
            switch (op)
            {
                case BinaryOp.Add:
                    if (left is StringValue || right is StringValue)
                        return Value.MakeConcat(left.GetString(), right.GetString());
                    return Value.Make(left.GetNumber() + right.GetNumber());
                case BinaryOp.Sub: return Value.Make(left.GetNumber() - right.GetNumber());
                case BinaryOp.Mul: return Value.Make(left.GetNumber() * right.GetNumber());
                case BinaryOp.Div: return Value.Make(left.GetNumber() / right.GetNumber());
                case BinaryOp.Mod: return Value.Make(left.GetNumber() % right.GetNumber());
                case BinaryOp.Eq: return Value.Make(Helpers.Op_eq(left, right));
                case BinaryOp.Ne: return Value.Make(Helpers.Op_ne(left, right));
                case BinaryOp.Lt: return Value.Make(Helpers.Op_lt(left, right));
                case BinaryOp.Gt: return Value.Make(Helpers.Op_gt(left, right));
                case BinaryOp.Le: return Value.Make(Helpers.Op_le(left, right));
                case BinaryOp.Ge: return Value.Make(Helpers.Op_ge(left, right));
                case BinaryOp.BitAnd: return Value.Make(Helpers.ToInteger(left) & Helpers.ToInteger(right));
                case BinaryOp.BitOr: return Value.Make(Helpers.ToInteger(left) | Helpers.ToInteger(right));
                case BinaryOp.Xor: return Value.Make(Helpers.Xor(Helpers.ToInteger(left), Helpers.ToInteger(right)));
                case BinaryOp.Shl: return Value.Make(Helpers.ToInteger(left) << Helpers.ToInteger(right));
                case BinaryOp.Shr: return Value.Make(Helpers.ToInteger(left) >> Helpers.ToInteger(right));
                default: throw new InvalidBrooxException("unknown operator " + (int)op);
            }
        }

        public static Value Unary(UnaryOp op, Value v)
        {
            switch (op)
            {
                case UnaryOp.Neg: return Value.Make(-v.GetNumber());
                case UnaryOp.Not: return Value.Make(!v.GetBoolean());
                case UnaryOp.BitNot: return Value.Make(Helpers.BitwiseNot(Helpers.ToInteger(v)));
                default: throw new InvalidBrooxException("unknown operator " + (int)op);
            }
        }
    }
}
