// The code editor that MarkupField drives: a plain text area, beside a gutter of line numbers that marks the
// lines the field's findings point at, over a line that says the findings of the line the caret is on, with a
// list of the field's completions offered as a word is typed (or on Control+Space). Each edit is reported to
// the field (Edited), and the field pulls the text back (content) when told that the writer paused (Paused) or
// left (Left).

const editors = new WeakMap();
const controlCharacter = /[\u0000-\u0008\u000b\u000c\u000e-\u001f\u007f]/;

/** Listens while the editor lives; dispose takes every listener away again. */
function listen(editor, target, type, handler) {
    target.addEventListener(type, handler);
    editor.listeners.push(() => target.removeEventListener(type, handler));
}

/** The line the caret is on, counted from 1. */
function caretLine(area) {
    return area.value.slice(0, area.selectionStart).split('\n').length;
}

/** Numbers the lines in the gutter; a line a finding points at is marked with its severity and its message. */
function number(editor) {
    const lines = editor.area.value.split('\n');
    editor.gutter.replaceChildren(...lines.map((text, index) => {
        const line = document.createElement('span');
        const findings = editor.diagnostics.filter(each => each.line === index + 1);
        line.className = 'markup-field__line';
        line.textContent = String(index + 1);
        if (findings.length > 0) {
            line.classList.add('markup-field__line--' + findings[0].severity);
            line.title = findings.map(each => each.message).join('\n');
        } else if (controlCharacter.test(text)) {
            line.classList.add('markup-field__line--control');
            line.title = editor.options.phrases['Control character'] ?? '';
        }
        return line;
    }));
    editor.gutter.scrollTop = editor.area.scrollTop;
}

/** Says the findings of the caret's line, once each time the caret reaches another line. */
function say(editor, always = false) {
    const line = caretLine(editor.area);
    if (line === editor.saidLine && !always) return;
    editor.saidLine = line;
    const findings = editor.diagnostics.filter(each => each.line === line);
    editor.said.textContent = findings.length === 0 ? ''
        : `${editor.options.phrases['Diagnostics'] ?? ''}: ${findings.map(each => each.message).join('; ')}`;
}

/** Tells the field of an edit, and of the pause after the last one. */
function edited(editor) {
    editor.field.invokeMethodAsync('Edited');
    clearTimeout(editor.pause);
    editor.pause = setTimeout(() => editor.field.invokeMethodAsync('Paused'), editor.options.cooldown);
}

/** The word before the caret that a completion would replace: in HTML it may begin with <, </ or &. */
function wordBefore(editor) {
    const before = editor.area.value.slice(0, editor.area.selectionStart);
    const pattern = editor.options.language === 'html' ? /(<\/?|&)?[\w.:-]*$/ : /[\w.:-]*$/;
    return pattern.exec(before)[0];
}

/** Offers the completions that begin with the word before the caret; with asked, all of them for no word. */
function offer(editor, asked = false) {
    const word = wordBefore(editor);
    const found = (word || asked)
        ? editor.completions.filter(each => each.toLowerCase().startsWith(word.toLowerCase()) && each !== word)
        : [];
    editor.offered = found.slice(0, 50);
    editor.marked = 0;
    editor.offers.replaceChildren(...editor.offered.map((each, index) => {
        const option = document.createElement('li');
        option.id = `${editor.offers.id}-${index}`;
        option.setAttribute('role', 'option');
        option.className = 'markup-field__completion';
        option.textContent = each;
        return option;
    }));
    mark(editor);
}

/** Shows which offered completion Enter or Tab takes, or hides the list when none is offered. */
function mark(editor) {
    const open = editor.offered.length > 0;
    editor.offers.hidden = !open;
    editor.area.setAttribute('aria-expanded', String(open));
    [...editor.offers.children].forEach((option, index) => option.setAttribute('aria-selected', String(index === editor.marked)));
    const marked = editor.offers.children[editor.marked];
    if (marked) {
        editor.area.setAttribute('aria-activedescendant', marked.id);
        marked.scrollIntoView({ block: 'nearest' });
    } else {
        editor.area.removeAttribute('aria-activedescendant');
    }
}

/** Puts a completion in place of the word before the caret, as typing would, so that undo takes it away again. */
function complete(editor, index) {
    const chosen = editor.offered[index];
    if (chosen === undefined) return;
    const caret = editor.area.selectionStart;
    const start = caret - wordBefore(editor).length;
    editor.area.focus();
    editor.area.setSelectionRange(start, caret);
    editor.completing = true;
    if (!document.execCommand('insertText', false, chosen)) {
        editor.area.setRangeText(chosen, start, caret, 'end');
        edited(editor);
        number(editor);
    }
    editor.completing = false;
    editor.offered = [];
    mark(editor);
}

/** The keys of the completion list while it is open; Control+Space opens it. */
function key(editor, event) {
    const open = editor.offered.length > 0;
    if (event.key === ' ' && event.ctrlKey) {
        event.preventDefault();
        offer(editor, true);
    } else if (open && (event.key === 'ArrowDown' || event.key === 'ArrowUp')) {
        event.preventDefault();
        const count = editor.offered.length;
        editor.marked = (editor.marked + (event.key === 'ArrowDown' ? 1 : count - 1)) % count;
        mark(editor);
    } else if (open && (event.key === 'Enter' || event.key === 'Tab')) {
        event.preventDefault();
        complete(editor, editor.marked);
    } else if (open && event.key === 'Escape') {
        event.preventDefault();
        editor.offered = [];
        mark(editor);
    }
}

/**
 * MarkupField: makes the editor in the element. Options: language, "html" or "plain"; editable; cooldown, the
 * milliseconds without an edit after which Paused is called; attributes, the field control's own, which go on
 * the text area; completions; phrases, the words the editor says, by their English names.
 */
export function create(element, field, options) {
    dispose(element);
    const area = document.createElement('textarea');
    area.wrap = 'off';
    area.setAttribute('aria-autocomplete', 'list');
    const gutter = Object.assign(document.createElement('div'), { className: 'markup-field__gutter' });
    gutter.setAttribute('aria-hidden', 'true');
    const offers = Object.assign(document.createElement('ul'), { className: 'markup-field__completions', hidden: true });
    offers.setAttribute('role', 'listbox');
    offers.setAttribute('aria-label', options.phrases['Completions'] ?? '');
    const said = Object.assign(document.createElement('p'), { className: 'markup-field__said' });
    said.setAttribute('role', 'status');
    said.setAttribute('aria-label', options.phrases['Diagnostics'] ?? '');
    element.replaceChildren(gutter, area, offers, said);
    element.setAttribute('data-language', options.language);

    const editor = {
        area, gutter, offers, said, field, options, listeners: [], given: {},
        completions: options.completions ?? [], diagnostics: [], offered: [], marked: 0, pause: 0, saidLine: 0,
    };
    editors.set(element, editor);
    setAttributes(element, options.attributes ?? {});
    setEnabled(element, options.editable);
    number(editor);

    listen(editor, area, 'input', () => {
        edited(editor);
        number(editor);
        if (!editor.completing) offer(editor);
        say(editor);
    });
    listen(editor, area, 'keydown', event => key(editor, event));
    listen(editor, area, 'keyup', () => say(editor));
    listen(editor, area, 'click', () => say(editor));
    listen(editor, area, 'scroll', () => gutter.scrollTop = area.scrollTop);
    listen(editor, area, 'blur', () => {
        editor.offered = [];
        mark(editor);
        clearTimeout(editor.pause);
        field.invokeMethodAsync('Left');
    });
    // A click on a completion keeps the focus, and the caret, in the text area.
    listen(editor, offers, 'mousedown', event => event.preventDefault());
    listen(editor, offers, 'click', event => {
        const option = event.target.closest('[role=option]');
        if (option) complete(editor, [...offers.children].indexOf(option));
    });
}

/** MarkupField: lets the person write in the editor, or only read it. */
export function setEnabled(element, enabled) {
    const editor = editors.get(element);
    if (editor) editor.area.readOnly = !enabled;
}

/** MarkupField: the field control's attributes (its id, class, label, descriptions, invalid state) on the text area, in place of the last given. */
export function setAttributes(element, attributes) {
    const editor = editors.get(element);
    if (!editor) return;
    Object.keys(editor.given).filter(name => !(name in attributes)).forEach(name => editor.area.removeAttribute(name));
    Object.entries(attributes).forEach(([name, value]) => editor.area.setAttribute(name, value));
    editor.given = { ...attributes };
    editor.offers.id = (editor.area.id || 'markup') + '-completions';
    editor.area.setAttribute('aria-controls', editor.offers.id);
}

/** MarkupField: the phrases offered as completions. */
export function setCompletions(element, completions) {
    const editor = editors.get(element);
    if (editor) editor.completions = completions ?? [];
}

/**
 * MarkupField: the findings to show, each {line, column, severity ("error", "warning" or "info"), message}: their
 * lines are marked in the gutter, and the caret's line says its own. Findings taken away are said to be gone.
 */
export function setDiagnostics(element, diagnostics) {
    const editor = editors.get(element);
    if (!editor) return;
    const had = editor.diagnostics.length > 0;
    editor.diagnostics = diagnostics ?? [];
    number(editor);
    say(editor, true);
    if (had && editor.diagnostics.length === 0) {
        editor.said.textContent = editor.options.phrases['No diagnostics'] ?? '';
    }
}

/** MarkupField: puts the caret at a finding's line and column, both counted from 1, with the line in view. */
export function goTo(element, line, column) {
    const editor = editors.get(element);
    if (!editor) return;
    const { area } = editor;
    const lines = area.value.split('\n');
    const at = Math.min(Math.max(line, 1), lines.length);
    const offset = lines.slice(0, at - 1).reduce((sum, each) => sum + each.length + 1, 0)
        + Math.min(Math.max(column, 1) - 1, lines[at - 1].length);
    area.focus();
    area.setSelectionRange(offset, offset);
    const style = getComputedStyle(area);
    const height = parseFloat(style.lineHeight) || parseFloat(style.fontSize) * 1.2;
    area.scrollTop = Math.max(0, (at - 1) * height - area.clientHeight / 2);
    say(editor, true);
}

/** MarkupField: the editor's text as a stream of UTF-8. */
export function content(element) {
    return new TextEncoder().encode(editors.get(element)?.area.value ?? '');
}

/** MarkupField: puts the field's value, streamed as UTF-8, into the editor. */
export async function load(element, stream) {
    const editor = editors.get(element);
    const text = new TextDecoder().decode(await stream.arrayBuffer());
    if (!editor) return;
    editor.area.value = text;
    editor.saidLine = 0;
    number(editor);
}

/** MarkupField: the field stops being edited; the editor goes, with everything it listened to. */
export function dispose(element) {
    const editor = editors.get(element);
    if (!editor) return;
    clearTimeout(editor.pause);
    editor.listeners.forEach(stop => stop());
    editors.delete(element);
    element.replaceChildren();
}
