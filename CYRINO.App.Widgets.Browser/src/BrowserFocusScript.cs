/*
 * Builds the JavaScript strings a browser widget runs in a page to focus one element, pick one
 * interactively, and read back the result. Every command except the status probe puts the whole
 * library in front of its call. The library's body returns early when window.__ltFocus already
 * exists, so the first command on a page installs it and later ones reuse its single shared state
 * object. In that object, apply and the picker set the selector, the mutation observer and timers
 * re-check it, and status reports it. The search timeout is written into the library text once, as
 * whole milliseconds formatted with the invariant culture, when the class is initialised.
 */
using System.Text.Json;
using CYRINO.Contracts.Constants;

namespace CYRINO.App.Widgets.Browser;

/// <summary>
/// JavaScript builders for the viewport focus and the element picker. A focus is attribute level
/// state written onto the matched element and its ancestors: the kept element fills the whole
/// viewport on the background color of its nearest opaque ancestor, its ancestors stop forming
/// containing blocks, and every sibling on the way up is hidden. A mutation observer re-applies
/// the selector while the page changes, and a selector that finds nothing before the search
/// timeout reports missing. The picker is a single ephemeral script: click an element, widen or
/// narrow with the wheel or [ and ], Enter picks; Esc cancels.
/// </summary>
public static class BrowserFocusScript
{
    /// <summary>
    /// Reads state without installing anything: when the library is absent it answers with the
    /// current URL and installed false. Otherwise it returns the state object as JSON text. Reading
    /// the state also resets the picked selector to null, so a selector chosen in the picker is
    /// reported by one status call only, and a later call shows picked as null.
    /// </summary>
    public const string Status =
        "(function(){var f=window.__ltFocus;return JSON.stringify(f?f.status():" +
        "{href:location.href,installed:false});})()";

    /// <summary>
    /// JsonSerializer turns the selector into a double-quoted string literal with its quotes and
    /// backslashes escaped, which JavaScript reads back as the same text. apply stores the
    /// selector, sets the deadline to now plus the timeout, starts the observer only if none is
    /// running, and checks at once, so the state is 'applied' or 'searching' right away. A selector
    /// that querySelector rejects is handled like one that matches nothing, so it ends as 'missing'
    /// once the deadline passes.
    /// </summary>
    public static string Apply(string selector) =>
        Library + ";\nwindow.__ltFocus.apply(" +
        JsonSerializer.Serialize(selector) + ");";

    /// <summary>
    /// clear stops the observer, drops the selector, removes every focus and path attribute, the
    /// background property and the injected style element, and sets the state to 'none'. A resize
    /// event is dispatched on the next tick only when an element had been focused, so the page can
    /// lay out again. A pending check timer still fires but returns at once because the selector is
    /// null.
    /// </summary>
    public static string Clear => Library + ";\nwindow.__ltFocus.clear();";

    /// <summary>
    /// pick first clears any focus. It then adds a highlight box, a label and a style that makes
    /// frames ignore the pointer, and captures clicks, pointer, touch and wheel events at the
    /// window. A second pick while one runs changes nothing. Choosing builds a selector from the
    /// target upward: a stable, unique id ends the walk; otherwise the part is a stable attribute
    /// or up to two stable classes, plus :nth-of-type when several siblings match. For children
    /// div.card, span, div.card, the third gives div.card:nth-of-type(2). The walk also stops once
    /// the path matches only the target, and if no path finds the target, nothing is applied.
    /// </summary>
    public static string Pick => Library + ";\nwindow.__ltFocus.pick();";

    /// <summary>
    /// end removes the listeners and overlay elements and sets picking to false, and it returns
    /// 'ok' even when no picker is running. The focus that pick cleared is not restored, and picked
    /// stays null, so after a cancel the page shows no focus.
    /// </summary>
    public static string CancelPick => Library + ";\nwindow.__ltFocus.cancel();";

    /// <summary>
    /// Each check is debounced to at most one per 150 ms through the timer field. It marks the
    /// element again when querySelector returns a different node, when the node lost its focus
    /// attribute, when the style element was removed, or when its parent lost the path attribute,
    /// so the focus comes back after a page re-renders. While nothing matches, the state is
    /// 'searching' until the deadline and 'missing' after it. The extra check at timeout plus 50 ms
    /// makes that switch even when no further mutations arrive. The background comes from the first
    /// ancestor whose computed colour is not transparent, or white if none has one.
    /// </summary>
    public static readonly string Library = """
(function () {
  if (window.__ltFocus) return 'ok';
  var FOCUS = 'data-lt-focus', PATH = 'data-lt-focus-path', STYLE = '__lt-focus-style';
  var TIMEOUT = __TIMEOUT__;
  var st = { selector: null, state: 'none', picked: null, picking: false, el: null,
    observer: null, deadline: 0, timer: 0 };

  var css =
    '[' + PATH + ']{transform:none!important;filter:none!important;contain:none!important;perspective:none!important}' +
    '[' + PATH + ']>:not([' + PATH + ']):not([' + FOCUS + ']){display:none!important}' +
    'html[' + PATH + '],body[' + PATH + ']{overflow:hidden!important}' +
    '[' + FOCUS + ']{position:fixed!important;inset:0!important;left:0!important;top:0!important;' +
    'width:100vw!important;height:100vh!important;max-width:none!important;max-height:none!important;' +
    'min-width:0!important;min-height:0!important;margin:0!important;overflow:auto!important;' +
    'z-index:2147483646!important;box-sizing:border-box!important;transform:none!important;' +
    'background:var(--lt-focus-bg)!important}';

  function resized() { setTimeout(function () { window.dispatchEvent(new Event('resize')); }, 0); }

  function background(el) {
    for (var n = el; n && n.nodeType === 1; n = n.parentElement) {
      var c = getComputedStyle(n).backgroundColor;
      if (c && c !== 'transparent' && !/rgba\(\s*0,\s*0,\s*0,\s*0\s*\)/.test(c)) return c;
    }
    return 'white';
  }

  function unmark() {
    var marked = document.querySelectorAll('[' + FOCUS + '],[' + PATH + ']');
    for (var i = 0; i < marked.length; i++) {
      marked[i].removeAttribute(FOCUS);
      marked[i].removeAttribute(PATH);
    }
    if (st.el) st.el.style.removeProperty('--lt-focus-bg');
    st.el = null;
  }

  function mark(el) {
    unmark();
    var bg = background(el);
    st.el = el;
    el.style.setProperty('--lt-focus-bg', bg);
    el.setAttribute(FOCUS, '');
    for (var p = el.parentElement; p; p = p.parentElement) p.setAttribute(PATH, '');
    if (!document.getElementById(STYLE)) {
      var s = document.createElement('style');
      s.id = STYLE;
      s.textContent = css;
      (document.head || document.documentElement).appendChild(s);
    }
    resized();
  }

  function find() {
    try { return document.querySelector(st.selector); } catch (e) { return null; }
  }

  function check() {
    st.timer = 0;
    if (!st.selector) return;
    var el = find();
    if (el) {
      if (el !== st.el || !el.hasAttribute(FOCUS) || !document.getElementById(STYLE) ||
          (el.parentElement && !el.parentElement.hasAttribute(PATH))) mark(el);
      st.state = 'applied';
    } else {
      if (st.el) unmark();
      st.state = Date.now() > st.deadline ? 'missing' : 'searching';
    }
  }

  function schedule() { if (!st.timer) st.timer = setTimeout(check, 150); }

  function apply(selector) {
    st.selector = selector;
    st.deadline = Date.now() + TIMEOUT;
    if (!st.observer) {
      st.observer = new MutationObserver(schedule);
      st.observer.observe(document.documentElement, { childList: true, subtree: true });
    }
    // Late content: the observer sees it; the timer turns searching into missing
    setTimeout(schedule, TIMEOUT + 50);
    check();
    return st.state;
  }

  function clear() {
    st.selector = null;
    st.state = 'none';
    if (st.observer) { st.observer.disconnect(); st.observer = null; }
    var had = !!st.el;
    unmark();
    var s = document.getElementById(STYLE);
    if (s) s.remove();
    if (had) resized();
    return 'ok';
  }

  // Selectors that survive a reload
  var ATTRS = ['data-testid', 'data-test-id', 'data-test', 'data-qa', 'data-cy', 'data-name',
    'aria-label', 'name'];
  var STATE_CLASS = /^(active|hover|focus|focused|selected|open|opened|visible|hidden|show|shown|disabled|expanded|collapsed)$/i;
  function esc(s) { return window.CSS && CSS.escape ? CSS.escape(s) : s.replace(/[^\w-]/g, '\\$&'); }
  function quote(v) { return '"' + v.replace(/["\\]/g, '\\$&') + '"'; }
  function count(sel) { try { return document.querySelectorAll(sel).length; } catch (e) { return 0; } }
  function stableId(id) { return id && id.length <= 64 && !/\d{3,}/.test(id) && !/[:\s]/.test(id) && /^[A-Za-z]/.test(id); }
  function stableClass(c) { return /^[A-Za-z][A-Za-z-]{2,40}$/.test(c) && !STATE_CLASS.test(c); }

  function part(el) {
    var tag = el.tagName.toLowerCase();
    if (stableId(el.id) && count('#' + esc(el.id)) === 1) return { sel: '#' + esc(el.id), anchor: true };
    var sel = tag;
    for (var i = 0; i < ATTRS.length; i++) {
      var v = el.getAttribute(ATTRS[i]);
      if (v && v.length <= 80 && !/\d{4,}/.test(v)) { sel = tag + '[' + ATTRS[i] + '=' + quote(v) + ']'; break; }
    }
    if (sel === tag) {
      var classes = [];
      for (var j = 0; j < el.classList.length && classes.length < 2; j++)
        if (stableClass(el.classList[j])) classes.push('.' + esc(el.classList[j]));
      sel = tag + classes.join('');
    }
    var parent = el.parentElement;
    if (parent) {
      var same = 0, index = 0;
      for (var k = 0; k < parent.children.length; k++) {
        var c = parent.children[k];
        if (c.tagName === el.tagName) { index++; if (c === el) break; }
      }
      for (var m = 0; m < parent.children.length; m++) {
        try { if (parent.children[m].matches(sel)) same++; } catch (e) { }
      }
      if (same > 1) sel += ':nth-of-type(' + index + ')';
    }
    return { sel: sel, anchor: false };
  }

  function selectorFor(el) {
    var parts = [];
    for (var cur = el; cur && cur !== document.documentElement; cur = cur.parentElement) {
      var p = part(cur);
      parts.unshift(p.sel);
      var sel = parts.join(' > ');
      if (count(sel) === 1 && document.querySelector(sel) === el) return sel;
      if (p.anchor) break;
    }
    var built = parts.join(' > ');
    try { if (document.querySelector(built) === el) return built; } catch (e) { }
    return null;
  }

  // The picker
  var pk = { box: null, label: null, frames: null, base: null, target: null, stack: [] };
  var BLOCK = ['mousedown', 'mouseup', 'pointerdown', 'pointerup', 'dblclick', 'contextmenu',
    'touchstart', 'touchend'];

  function describe(el) {
    var d = el.tagName.toLowerCase();
    if (el.id) d += '#' + el.id;
    else if (el.classList.length) d += '.' + el.classList[0];
    return d.length > 60 ? d.slice(0, 60) + '…' : d;
  }

  function draw() {
    if (!pk.target) return;
    var r = pk.target.getBoundingClientRect();
    var b = pk.box.style;
    b.left = r.left + 'px'; b.top = r.top + 'px'; b.width = r.width + 'px'; b.height = r.height + 'px';
    pk.label.textContent = describe(pk.target) + '  ' + Math.round(r.width) + '×' + Math.round(r.height) +
      '   wheel or [ ]: wider / narrower · click: pick · Esc: cancel';
    var l = pk.label.style;
    l.left = Math.max(0, r.left) + 'px';
    l.top = (r.top > 24 ? r.top - 22 : Math.max(0, r.top) + 2) + 'px';
  }

  function widen() {
    var p = pk.target && pk.target.parentElement;
    if (p && p !== document.documentElement) { pk.stack.push(pk.target); pk.target = p; draw(); }
  }

  function narrow() { if (pk.stack.length) { pk.target = pk.stack.pop(); draw(); } }

  function stop(e) { e.preventDefault(); e.stopPropagation(); e.stopImmediatePropagation(); }

  function onMove(e) {
    var t = document.elementFromPoint(e.clientX, e.clientY);
    if (t && t !== pk.base && t !== pk.box && t !== pk.label) {
      pk.base = t; pk.target = t; pk.stack = []; draw();
    }
  }

  function onWheel(e) { stop(e); if (e.deltaY < 0) widen(); else if (e.deltaY > 0) narrow(); }

  function onKey(e) {
    if (e.key === 'Escape') { stop(e); end(); }
    else if (e.key === '[' || e.key === 'ArrowUp') { stop(e); widen(); }
    else if (e.key === ']' || e.key === 'ArrowDown') { stop(e); narrow(); }
    else if (e.key === 'Enter') { stop(e); choose(); }
  }

  function onClick(e) { stop(e); choose(); }

  function choose() {
    var target = pk.target;
    end();
    var sel = target && selectorFor(target);
    if (sel) { st.picked = sel; apply(sel); }
  }

  function end() {
    st.picking = false;
    window.removeEventListener('mousemove', onMove, true);
    window.removeEventListener('wheel', onWheel, { capture: true });
    window.removeEventListener('keydown', onKey, true);
    window.removeEventListener('click', onClick, true);
    for (var i = 0; i < BLOCK.length; i++) window.removeEventListener(BLOCK[i], stop, true);
    if (pk.box) pk.box.remove();
    if (pk.label) pk.label.remove();
    if (pk.frames) pk.frames.remove();
    pk.box = pk.label = pk.frames = pk.base = pk.target = null;
    pk.stack = [];
    return 'ok';
  }

  function pick() {
    if (st.picking) return 'ok';
    clear();
    st.picking = true;
    st.picked = null;
    pk.box = document.createElement('div');
    pk.box.style.cssText = 'position:fixed;pointer-events:none;z-index:2147483647;' +
      'border:2px solid #3b82f6;background:rgba(59,130,246,.15);box-sizing:border-box;left:0;top:0;width:0;height:0';
    pk.label = document.createElement('div');
    pk.label.style.cssText = 'position:fixed;pointer-events:none;z-index:2147483647;' +
      'font:12px/18px system-ui,sans-serif;color:#fff;background:#1e3a8a;padding:1px 6px;' +
      'border-radius:3px;white-space:nowrap;left:0;top:0';
    pk.label.textContent = 'Point at an area · wheel or [ ]: wider / narrower · click: pick · Esc: cancel';
    // Frames would take the pointer into their own document: pointed at as one element
    pk.frames = document.createElement('style');
    pk.frames.textContent = 'iframe,frame,embed,object{pointer-events:none!important}';
    document.documentElement.appendChild(pk.frames);
    document.documentElement.appendChild(pk.box);
    document.documentElement.appendChild(pk.label);
    window.addEventListener('mousemove', onMove, true);
    window.addEventListener('wheel', onWheel, { capture: true, passive: false });
    window.addEventListener('keydown', onKey, true);
    window.addEventListener('click', onClick, true);
    for (var i = 0; i < BLOCK.length; i++) window.addEventListener(BLOCK[i], stop, true);
    return 'ok';
  }

  function status() {
    var r = { href: location.href, installed: true, selector: st.selector, state: st.state,
      picking: st.picking, picked: st.picked };
    st.picked = null;
    return r;
  }

  window.__ltFocus = { apply: apply, clear: clear, pick: pick, cancel: end, status: status };
  return 'ok';
})()
""".Replace("__TIMEOUT__",
    ((int)BrowserConstants.FocusSearchTimeout.TotalMilliseconds).ToString(
        System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal);
}
