// The library's script: the parts of the components that only the browser can do. Each export is called by
// the component named in its comment, and does what that caller relies on; nothing else is exported. Every
// component imports this one module, so what one export starts page-wide is started once, however many
// components ask for it. Plain browser features only: the popover API, <dialog>, cookies and the clipboard.

const started = new Set();

/** Runs start once for the page, however many components ask for it. */
function once(name, start) {
    if (!started.has(name)) {
        started.add(name);
        start();
    }
}

/** Whether an element is drawn, and so can take the focus or be measured. */
function shown(element) {
    return element.getClientRects().length > 0;
}

/** Whether the focus is in something that takes typing, where plain keys are the box's own. */
function typingIn(element) {
    return element instanceof HTMLElement
        && (element.isContentEditable || element.matches('textarea, select, input:not([type=button], [type=checkbox], [type=radio], [type=submit], [type=reset])'));
}

/** Whether a key press has Control, Alt or the Windows/Command key with it. */
function modified(event) {
    return event.ctrlKey || event.altKey || event.metaKey;
}

/**
 * The pressed combination spelled as aria-keyshortcuts writes it, and as KeyCombination.AriaKeyShortcuts does:
 * the modifiers in the order Control, Alt, Shift, Meta, then the key; a letter in upper case, "+" as Plus, and
 * no Shift with a symbol, which is matched by the character it types. Null for a modifier pressed alone.
 */
function combination(event) {
    let key = event.key;
    if (!key || ['Control', 'Alt', 'Shift', 'Meta', 'AltGraph', 'Dead', 'Unidentified'].includes(key)) {
        return null;
    }
    // Alt on an Apple keyboard types another character; the key's place then names the letter or digit.
    if (key.length === 1 && !/[A-Za-z0-9]/.test(key) && /^(Key[A-Z]|Digit[0-9])$/.test(event.code ?? '')) {
        key = event.code.slice(-1);
    }
    const symbol = key.length === 1 && !/[A-Za-z0-9]/.test(key);
    const keys = [];
    if (event.ctrlKey) keys.push('Control');
    if (event.altKey) keys.push('Alt');
    if (event.shiftKey && !symbol) keys.push('Shift');
    if (event.metaKey) keys.push('Meta');
    keys.push(key === '+' ? 'Plus' : key === ' ' ? 'Space' : key.length === 1 ? key.toUpperCase() : key);
    return keys.join('+');
}

/** Whether the page runs on an Apple platform, where a form is saved with Command and Enter. */
function onApple() {
    return /Mac|iPhone|iPad|iPod/.test(navigator.userAgentData?.platform ?? navigator.platform ?? '');
}

function cookie(name) {
    const found = document.cookie.split(';').map(pair => pair.trim()).find(pair => pair.startsWith(name + '='));
    return found === undefined ? null : decodeURIComponent(found.slice(name.length + 1));
}

/** Writes a cookie for the whole site for a year, or takes it away when the value is empty. */
function setCookie(name, value) {
    document.cookie = value
        ? `${name}=${encodeURIComponent(value)}; path=/; max-age=31536000; samesite=lax`
        : `${name}=; path=/; max-age=0; samesite=lax`;
}

/** Stops the page scrolling under keys that a component's own key handler answers. */
function keepKeys(selector, keys) {
    document.addEventListener('keydown', event => {
        if (!modified(event) && keys.includes(event.key) && event.target instanceof Element && event.target.matches(selector)) {
            event.preventDefault();
        }
    });
}

/** The first control in a part of the page that a person can type in or choose with, focused. */
function focusFirstIn(part) {
    const control = [...part.querySelectorAll('input:not([type=hidden]), select, textarea, [contenteditable=true], [role=textbox], [role=combobox]')]
        .find(each => !each.disabled && each.tabIndex >= 0 && !each.closest('[hidden], [inert]') && shown(each)
            && (each.type !== 'radio' || each.checked || !part.querySelector(`input[type=radio][name="${CSS.escape(each.name)}"]:checked`)));
    control?.focus();
    return control !== undefined && document.activeElement === control;
}

// ---- Placing popovers under the box they belong to

const placed = new Map();

/** Places an open popover under its box, flipped above it where there is no room below, and keeps it there. */
function placeUnder(popover, box) {
    const room = box.getBoundingClientRect();
    const below = innerHeight - room.bottom;
    const height = popover.scrollHeight;
    const above = below < height && room.top > below;
    Object.assign(popover.style, {
        position: 'fixed',
        margin: '0',
        inset: 'auto',
        minWidth: room.width + 'px',
        left: Math.max(0, Math.min(room.left, innerWidth - popover.offsetWidth)) + 'px',
        top: above ? Math.max(0, room.top - height) + 'px' : room.bottom + 'px',
        maxHeight: (above ? room.top : below) + 'px',
        overflow: 'auto',
    });
    placed.set(popover, box);
    once('placing', () => {
        const again = () => placed.forEach((under, each) => each.isConnected && each.matches(':popover-open')
            ? placeUnder(each, under)
            : placed.delete(each));
        addEventListener('scroll', again, true);
        addEventListener('resize', again);
    });
}

/** Places the popovers that open under a box of their own as they open: boxes is a list of [popover, its box]. */
function placeOnOpening(boxes) {
    document.addEventListener('toggle', event => {
        if (event.newState !== 'open' || !(event.target instanceof Element)) return;
        for (const [selector, boxOf] of boxes) {
            const box = event.target.matches(selector) && boxOf(event.target);
            if (box) {
                placeUnder(event.target, box);
                return;
            }
        }
    }, true);
}

// ---- Keeping the chosen option of a list in view, and other attributes the components render

const answers = new Map();
let attributes = null;

/** Calls answer with each element whose attribute the components change, as it changes. */
function onAttribute(name, answer) {
    answers.set(name, [...(answers.get(name) ?? []), answer]);
    attributes ??= new MutationObserver(changes => changes.forEach(change =>
        answers.get(change.attributeName)?.forEach(each => each(change.target))));
    attributes.observe(document.body, { subtree: true, attributes: true, attributeFilter: [...answers.keys()] });
}

/** A combobox's marked option is scrolled into its list's view as the arrows move it. */
function followActiveOptions() {
    once('active-options', () => onAttribute('aria-activedescendant', box => {
        const id = box.getAttribute('aria-activedescendant');
        if (id) document.getElementById(id)?.scrollIntoView({ block: 'nearest' });
    }));
}

// ---- The shell

/** ApplicationShell: tells the shell when its action drawer opens, so the menu and the drawer are never open together. */
export function watchActionDrawer(drawer, shell) {
    drawer.addEventListener('toggle', event => {
        if (event.newState === 'open') {
            shell.invokeMethodAsync('ActionDrawerOpened');
        }
    });
}

/** ApplicationShell: hides the action drawer when the menu opens. */
export function hideActionDrawer(drawer) {
    if (drawer.matches(':popover-open')) {
        drawer.hidePopover();
    }
}

/** ApplicationShell: a new page closes whatever popover the last one left open. */
export function closePopoversOnPageChange() {
    document.querySelectorAll(':popover-open').forEach(popover => popover.hidePopover());
}

/** ApplicationShell: remembers the folded menu in the cookie the server reads (NavigationFoldCookie). */
export function rememberNavigationFold(folded) {
    setCookie('misadex.navigation', folded ? 'folded' : '');
}

/** ApplicationShell: whether the cookie says the menu is folded. */
export function navigationFoldRemembered() {
    return cookie('misadex.navigation') === 'folded';
}

/** NavigationMenu: remembers the positions of the groups opened by hand ("1.3"), in the cookie the server reads. */
export function rememberNavigationGroups(positions) {
    setCookie('misadex.navigation-groups', positions);
}

/** NavigationMenu: the remembered group positions, or null. */
export function navigationGroupsRemembered() {
    return cookie('misadex.navigation-groups');
}

const tips = '.misadex-btn__reason, .key-figure__tip, .marker__words, .field-changed__tip, .line-mark__tip';

/**
 * ApplicationShell: Escape hides the tooltip the pointer or the focus is showing (the reason of a dimmed button,
 * a key figure's label, a mark's words, a change's undo), until the pointer and the focus leave its owner.
 */
export function watchTooltips() {
    once('tooltips', () => {
        const owner = tip => tip.parentElement.closest('button, a, [tabindex]') ?? tip.parentElement;
        const hidden = new Set();
        document.addEventListener('keydown', event => {
            if (event.key !== 'Escape') return;
            document.querySelectorAll(tips).forEach(tip => {
                if (owner(tip).matches(':hover, :focus-within')) {
                    tip.style.display = 'none';
                    hidden.add(tip);
                }
            });
        });
        const back = () => setTimeout(() => hidden.forEach(tip => {
            if (!tip.isConnected || !owner(tip).matches(':hover, :focus-within')) {
                tip.style.display = '';
                hidden.delete(tip);
            }
        }));
        document.addEventListener('pointerout', back);
        document.addEventListener('focusout', back);
    });
}

/**
 * ApplicationShell: marks the words that an ellipsis has cut (a button's label, a text column's cell) with
 * data-cut as the pointer or the focus reaches them, so that the whole words kept beside them show only there.
 */
export function watchCuts() {
    once('cuts', () => {
        const mark = event => {
            if (!(event.target instanceof Element)) return;
            const owner = event.target.closest('button, a, td, th') ?? event.target;
            owner.querySelectorAll('.misadex-btn__text, .row-list__text').forEach(words =>
                words.toggleAttribute('data-cut', words.scrollWidth > words.clientWidth));
        };
        document.addEventListener('pointerover', mark);
        document.addEventListener('focusin', mark);
    });
}

/**
 * PageFocus: on a new page, the focus goes where its work starts: the field marked focus-only-way, or the one
 * marked focus (left alone on a touch screen, where it would put a keyboard over the page), not one inside a
 * subordinate part (data-misadex-not-a-start); else the page's heading, so that reading starts at the top.
 */
export function focusPageStart() {
    const main = document.querySelector('main') ?? document.body;
    const start = ['.focus-only-way', matchMedia('(pointer: coarse)').matches ? null : '.focus']
        .filter(Boolean)
        .flatMap(selector => [...main.querySelectorAll(selector)])
        .find(each => !each.closest('[data-misadex-not-a-start]') && !each.disabled && shown(each));
    const target = start ?? main.querySelector('h1') ?? main;
    if (!start && !target.hasAttribute('tabindex')) {
        target.setAttribute('tabindex', '-1');
    }
    target.focus({ preventScroll: !start });
}

// ---- Menu and record search

const menuSearches = new Map();

/** MenuSearch: its keys (Alt+Q) put the focus in the menu's search box, opening the menu first where it is shut. */
export function watchMenuSearch(box, keys) {
    unwatchMenuSearch(box);
    followActiveOptions();
    const press = event => {
        if (combination(event) !== keys) return;
        event.preventDefault();
        if (!shown(box)) {
            document.querySelector('[aria-controls="app-navigation"][aria-expanded="false"]')?.click();
        }
        let tries = 20;
        const reach = () => shown(box) ? (box.focus(), box.select()) : tries-- > 0 && setTimeout(reach, 50);
        reach();
    };
    document.addEventListener('keydown', press);
    menuSearches.set(box, press);
}

/** MenuSearch: a place was chosen and the page is left, so the emptied box lets the focus go. */
export function menuSearchChosen(box) {
    box.blur();
}

/** MenuSearch: stops listening for its keys. */
export function unwatchMenuSearch(box) {
    document.removeEventListener('keydown', menuSearches.get(box));
    menuSearches.delete(box);
}

const recordSearches = new Map();

/**
 * RecordSearch: the opener and the opening keys show the sheet with the focus in its box; Escape, the close button
 * and a click away hide it again; an action's keys pressed in the sheet are handed to Act, spelled as the action
 * names them.
 */
export function watchRecordSearch(sheet, opener, box, openKeys, actionKeys, search) {
    unwatchRecordSearch(sheet);
    followActiveOptions();
    const open = () => {
        if (!sheet.matches(':popover-open')) sheet.showPopover();
        box.focus();
        box.select();
    };
    const close = () => {
        if (sheet.matches(':popover-open')) sheet.hidePopover();
        opener.focus();
    };
    const press = event => {
        const pressed = combination(event);
        if (openKeys.includes(pressed)) {
            event.preventDefault();
            open();
        } else if (sheet.matches(':popover-open') && sheet.contains(event.target)) {
            if (actionKeys.includes(pressed)) {
                event.preventDefault();
                search.invokeMethodAsync('Act', pressed);
            } else if (pressed === 'Escape') {
                close();
            }
        }
    };
    const click = event => {
        if (opener.contains(event.target)) open();
        else if (event.target.closest?.('.record-search__close') && sheet.contains(event.target)) close();
        else if (!sheet.contains(event.target) && sheet.matches(':popover-open')) sheet.hidePopover();
    };
    document.addEventListener('keydown', press);
    document.addEventListener('click', click);
    recordSearches.set(sheet, () => {
        document.removeEventListener('keydown', press);
        document.removeEventListener('click', click);
    });
}

/** RecordSearch: a result was chosen and the page is left, so the sheet goes. */
export function recordSearchChosen(sheet) {
    if (sheet.matches(':popover-open')) sheet.hidePopover();
}

/** RecordSearch: stops listening for its keys. */
export function unwatchRecordSearch(sheet) {
    recordSearches.get(sheet)?.();
    recordSearches.delete(sheet);
}

// ---- Keyboard shortcuts

let shortcuts = null;

/** Whether two references passed from .NET stand for the same object. */
function same(one, other) {
    return one === other || (one?._id !== undefined && one._id === other?._id);
}

/**
 * A key press, for the framework's own keys and the page's shortcuts. F2 selects the text of the field with the
 * focus; Control (or Command) with Enter presses the save button nearest the focus, which names those keys in its
 * aria-keyshortcuts; a combination the page registered goes to Pressed, unless it is a plain key typed into a box.
 */
function pressShortcut(event) {
    const pressed = combination(event);
    if (!pressed || event.defaultPrevented) return;
    const focus = document.activeElement;
    if (pressed === 'F2' && typingIn(focus)) {
        event.preventDefault();
        focus.isContentEditable ? getSelection().selectAllChildren(focus) : focus.select?.();
    } else if (pressed === 'Control+Enter' || pressed === 'Meta+Enter') {
        const saves = `[aria-keyshortcuts~="${pressed}"]:not(:disabled, [aria-disabled=true])`;
        for (let around = focus; around; around = around.parentElement) {
            const save = [...around.querySelectorAll(saves)].find(shown);
            if (save) {
                event.preventDefault();
                save.click();
                return;
            }
        }
    } else if (shortcuts?.combinations.has(pressed) && !event.repeat && (modified(event) || /^F\d/.test(event.key) || !typingIn(focus))) {
        event.preventDefault();
        shortcuts.host.invokeMethodAsync('Pressed', pressed);
    }
}

/** KeyboardShortcutHost: starts listening for the combinations in force, and answers whether the page runs on an Apple platform. */
export function watchShortcuts(host, combinations) {
    shortcuts = { host, combinations: new Set(combinations) };
    once('shortcuts', () => document.addEventListener('keydown', pressShortcut));
    return onApple();
}

/** KeyboardShortcutHost: the combinations in force changed. */
export function setShortcuts(combinations) {
    if (shortcuts) shortcuts.combinations = new Set(combinations);
}

/** KeyboardShortcutHost: stops handing combinations to the host that is going. */
export function unwatchShortcuts(host) {
    if (same(shortcuts?.host, host)) shortcuts = null;
}

// ---- Dialogues

/** QuestionDialogue: puts the question up as a modal dialogue; the browser focuses its first answer. */
export function openDialogue(dialog) {
    if (!dialog.open) dialog.showModal();
}

/**
 * DialogueForm: puts the form up as a modal dialogue with the focus on its first field, or on the dialogue where
 * it has none. While the form is busy (data-busy), Escape does not take it away.
 */
export function openFormDialogue(dialog, form) {
    dialog.addEventListener('cancel', event => {
        if (dialog.hasAttribute('data-busy')) event.preventDefault();
    });
    openDialogue(dialog);
    if (!focusFirstIn(form)) dialog.focus();
}

/**
 * DialogueView: puts the view up as a modal dialogue. The element its body marks with the class focus takes the focus;
 * else a body longer than the dialogue does, so that the keys scroll it from the top; else the close button in the
 * footer (data-misadex-close) does.
 */
export function openViewDialogue(dialog, body, footer) {
    openDialogue(dialog);
    const marked = body.querySelector('.focus');
    if (marked) {
        marked.focus();
    } else if (body.scrollHeight > body.clientHeight) {
        body.tabIndex = 0;
        body.focus();
    } else {
        footer.querySelector('[data-misadex-close]')?.focus();
    }
}

/** DialogueForm, DialogueView, QuestionDialogue: closes the dialogue; its close event is what settles it, so one fires even when it was not open. */
export function closeDialogue(dialog) {
    if (dialog.open) dialog.close();
    else dialog.dispatchEvent(new Event('close'));
}

// ---- Controls

/** CopyButton: Control (or Command) with C on a copy button, with no text selected, presses it. */
export function watchCopyButtons() {
    once('copy-buttons', () => document.addEventListener('keydown', event => {
        const button = event.target instanceof Element && event.target.closest('.copy-button button');
        if (button && (event.ctrlKey || event.metaKey) && event.key.toLowerCase() === 'c' && !getSelection().toString()) {
            event.preventDefault();
            button.click();
        }
    }));
}

/**
 * CopyButton: puts the value on the clipboard and says how it went: "copied", "refused" when the browser would
 * not, "unavailable" when it has no clipboard to write to. Where the clipboard's own call is refused, the
 * value is copied through a selected text area inside the button's own element, which keeps the focus near.
 */
export async function copyText(element, value) {
    try {
        if (!navigator.clipboard) throw new Error('No clipboard');
        await navigator.clipboard.writeText(value ?? '');
        return 'copied';
    } catch {
        const focus = document.activeElement;
        const area = document.createElement('textarea');
        area.value = value ?? '';
        area.setAttribute('readonly', '');
        area.style.cssText = 'position: fixed; opacity: 0; pointer-events: none';
        element.append(area);
        area.select();
        let copied = false;
        try {
            copied = document.execCommand('copy');
        } catch {
            return 'unavailable';
        } finally {
            area.remove();
            focus?.focus?.();
        }
        return copied ? 'copied' : navigator.clipboard ? 'refused' : 'unavailable';
    }
}

/** The src of each picture in a part of the page that has already failed to load, exactly as rendered. */
function unread(part) {
    return [...part.querySelectorAll('img')]
        .filter(picture => picture.complete && picture.naturalWidth === 0 && picture.getAttribute('src'))
        .map(picture => picture.getAttribute('src'));
}

/**
 * DocumentPages: keeps the page from scrolling under the strip's keys, and answers which pictures failed to load
 * before the component was listening.
 */
export function watchDocumentPages(root) {
    once('document-pages', () => keepKeys('.document-pages__thumbnail', ['ArrowUp', 'ArrowDown', 'ArrowLeft', 'ArrowRight', 'PageUp', 'PageDown', 'Home', 'End']));
    return unread(root);
}

/** EditActions, RepeatedRows: focuses the first field of a part of the page, and says whether there was one. */
export function focusFirstField(part) {
    return part instanceof Element && focusFirstIn(part);
}

/**
 * Tabs: keeps the page from scrolling under the tab keys, and marks a tab set whose bar does not fit its width
 * with tabs--narrow, where its choice list takes the bar's place.
 */
export function watchTabs() {
    once('tabs', () => {
        keepKeys('[role=tab]', ['ArrowLeft', 'ArrowRight', 'Home', 'End']);
        const needs = new WeakMap();
        const fit = tabs => {
            const bar = tabs.querySelector(':scope > .tabs__list');
            if (!bar) return;
            if (shown(bar)) needs.set(tabs, bar.scrollWidth);
            tabs.classList.toggle('tabs--narrow', (needs.get(tabs) ?? 0) > tabs.clientWidth);
        };
        const sizes = new ResizeObserver(entries => entries.forEach(entry => fit(entry.target)));
        const look = () => document.querySelectorAll('.tabs').forEach(tabs => {
            if (!needs.has(tabs)) {
                needs.set(tabs, 0);
                sizes.observe(tabs);
            }
        });
        new MutationObserver(look).observe(document.body, { childList: true, subtree: true });
        look();
    });
}

// ---- Fields

/** ChangedMark, ConflictChoice: moves the focus to the field's control before the choice redraws the mark away. */
export function focusFieldOf(element, controlId) {
    const control = document.getElementById(controlId);
    if (!control) return false;
    if (control.matches('input, select, textarea, button, [tabindex], [contenteditable=true]')) {
        control.focus();
    } else {
        focusFirstIn(control);
    }
    return control.contains(document.activeElement);
}

/**
 * FieldTip: Escape shuts the tip that the pointer or the focused control is showing, as the tip's own key handler
 * does for the focus inside it, until the pointer leaves the tip or the control the focus.
 */
export function watchTipEscape() {
    once('tip-escape', () => {
        const shut = tip => {
            tip.classList.add('field-tip--dismissed');
            const open = () => tip.classList.remove('field-tip--dismissed');
            tip.addEventListener('mouseleave', open, { once: true });
            document.activeElement?.addEventListener('focusout', open, { once: true });
        };
        document.addEventListener('keydown', event => {
            if (event.key !== 'Escape') return;
            document.querySelectorAll('.field-tip:hover').forEach(shut);
            (document.activeElement?.getAttribute('aria-describedby') ?? '').split(' ')
                .map(id => id && document.getElementById(id)?.closest('.field-tip'))
                .forEach(tip => tip && shut(tip));
        });
    });
}

/**
 * FileUpload: files dropped on the area are handed to the upload's file input as if chosen there, with its
 * change event; the area carries data-dragging while files are held over it. A dimmed area takes nothing.
 */
export function watchFileDrop(area, input) {
    const takes = event => event.dataTransfer?.types.includes('Files') && !input.disabled && !area.hasAttribute('data-unavailable');
    area.addEventListener('dragover', event => {
        if (!takes(event)) return;
        event.preventDefault();
        event.dataTransfer.dropEffect = 'copy';
        area.setAttribute('data-dragging', '');
    });
    area.addEventListener('dragleave', event => {
        if (!area.contains(event.relatedTarget)) area.removeAttribute('data-dragging');
    });
    area.addEventListener('drop', event => {
        area.removeAttribute('data-dragging');
        if (!takes(event)) return;
        event.preventDefault();
        input.files = event.dataTransfer.files;
        input.dispatchEvent(new Event('change', { bubbles: true }));
    });
}

/**
 * RepeatedRows: a group laid out as a table sets --repeated-rows-columns to the number of fields in a row, so that
 * every row lays its fields on the same columns.
 */
export function watchRepeatedTables() {
    once('repeated-tables', () => {
        const count = () => document.querySelectorAll('.repeated-rows--table').forEach(table => {
            const row = table.querySelector(':scope > .repeated-row:not(.repeated-row--removed) > .repeated-row__content');
            if (row) table.style.setProperty('--repeated-rows-columns', String(row.childElementCount));
        });
        new MutationObserver(count).observe(document.body, { childList: true, subtree: true });
        count();
    });
}

/**
 * TypeAheadField: shows the list of a type-ahead box while the box says it is expanded, under the box, and hides
 * it when not; the marked option is kept in view. Clicked while its list is closed and nothing is typed (no
 * data-typed), the box's words are selected at the click, so that typing replaces them. Enter on a marked option
 * only chooses it, which the field's own key handler does: it does not also submit the form the box stands in.
 */
export function watchTypeAheads() {
    once('type-aheads', () => {
        followActiveOptions();
        document.addEventListener('keydown', event => {
            if (event.key === 'Enter' && event.target instanceof Element
                && event.target.matches('.field-typeahead > input[aria-activedescendant]')) {
                event.preventDefault();
            }
        });
        document.addEventListener('click', event => {
            const box = event.target;
            if (box instanceof HTMLInputElement && box.matches('.field-typeahead > input:not([data-typed])')
                && !document.getElementById(box.getAttribute('aria-controls'))?.matches(':popover-open')) box.select();
        });
        const follow = box => {
            const list = box.matches('.field-typeahead > input') && document.getElementById(box.getAttribute('aria-controls'));
            if (!list) return;
            const open = box.getAttribute('aria-expanded') === 'true';
            if (open && !list.matches(':popover-open')) {
                list.showPopover();
                placeUnder(list, box);
            } else if (!open && list.matches(':popover-open')) {
                list.hidePopover();
            }
        };
        onAttribute('aria-expanded', follow);
        document.querySelectorAll('.field-typeahead > input').forEach(follow);
    });
}

/**
 * DateRangeField: places a range calendar under its box as it opens; while the first day of a range waits for
 * its last (data-pending), the days from it to the one under the pointer or the focus are marked
 * range-calendar__day--reach, to show the range the next pick makes.
 */
export function watchRangeCalendars() {
    once('range-calendars', () => {
        placeOnOpening([['.range-calendar', calendar => calendar.closest('.field-range')]]);
        const reach = event => {
            const calendar = event.target instanceof Element && event.target.closest('.range-calendar');
            if (!calendar) return;
            const from = calendar.getAttribute('data-pending');
            const to = event.type === 'pointerleave' ? null : event.target.closest('[data-day]')?.getAttribute('data-day');
            calendar.querySelectorAll('[data-day]').forEach(day => {
                const at = day.getAttribute('data-day');
                day.classList.toggle('range-calendar__day--reach', Boolean(from && to && at >= from && at <= to));
            });
        };
        document.addEventListener('pointerover', reach);
        document.addEventListener('focusin', reach);
        document.addEventListener('pointerleave', reach, true);
    });
}

/**
 * DateTimeField: places a moment's calendar and clock under their boxes as they open, with the held hour and
 * minute in view.
 */
export function watchMomentBoxes() {
    once('moment-boxes', () => {
        placeOnOpening([['.field-date-time .field-date [popover], .field-date-time .field-time [popover]', popover => popover.closest('.field-date, .field-time')]]);
        document.addEventListener('toggle', event => {
            if (event.newState === 'open' && event.target instanceof Element && event.target.matches('.time-picker')) {
                event.target.querySelectorAll('.time-picker__value--held').forEach(held => held.scrollIntoView({ block: 'nearest' }));
            }
        }, true);
    });
}

/** DateTimeField: after the value is written back into the boxes, the box with the focus has its text selected again. */
export function selectEnteredMomentBox(dateBox, timeBox) {
    if (document.activeElement === dateBox || document.activeElement === timeBox) {
        document.activeElement.select();
    }
}

// ---- Tables

/** Gallery: the pictures that failed to load before the gallery was listening, by their src as rendered. */
export function unreadPictures(list) {
    return unread(list);
}

/** Whether a master-detail shows its detail in place of its list, as on a narrow screen: the list hidden, or covered. */
function detailInstead(root) {
    const list = root.querySelector('.master-detail__list');
    const detail = root.querySelector('.master-detail__detail');
    if (!list || !detail || !shown(list)) return true;
    const [under, over] = [list.getBoundingClientRect(), detail.getBoundingClientRect()];
    return over.left < under.right - 1 && under.left < over.right - 1 && over.top < under.bottom - 1 && under.top < over.bottom - 1;
}

/** MasterDetail: where the detail stands in the list's place, Escape inside it goes back to the list. */
export function watchMasterDetail(root) {
    root.addEventListener('keydown', event => {
        if (event.key === 'Escape' && !event.defaultPrevented && event.target.closest('.master-detail__detail') && detailInstead(root)) {
            root.querySelector('.master-detail__back button')?.click();
        }
    });
}

/**
 * MasterDetail: a detail just chosen is brought into view; where it stands in the list's place, the focus goes
 * into it (to its way back), since the row that chose it is no longer on screen.
 */
export function showMasterDetail(root) {
    const detail = root.querySelector('.master-detail__detail--chosen');
    if (!detail) return;
    if (detailInstead(root)) {
        detail.scrollIntoView({ block: 'start' });
        detail.querySelector('.master-detail__back button')?.focus();
    } else {
        detail.scrollIntoView({ block: 'nearest' });
    }
}

/** MasterDetail: the way back to the list is the history's own Back. */
export function goBack() {
    history.back();
}

/** RowList: the arrow keys, Home, End and Space move between and choose rows (data-misadex-choice-row) without scrolling the page. */
export function watchRowLists() {
    once('row-lists', () => keepKeys('[data-misadex-choice-row]', ['ArrowUp', 'ArrowDown', 'Home', 'End', ' ']));
}

// ---- Calendars

/** BrowserDay: today as the browser's clock has it, yyyy-MM-dd. */
export function browserToday() {
    const today = new Date();
    return [today.getFullYear(), today.getMonth() + 1, today.getDate()]
        .map((part, index) => String(part).padStart(index === 0 ? 4 : 2, '0'))
        .join('-');
}

/** MonthCalendar: the arrow, Home, End and page keys move between days without scrolling the page. */
export function watchMonthCalendars() {
    once('month-calendars', () => keepKeys('.month-calendar__day', ['ArrowLeft', 'ArrowRight', 'ArrowUp', 'ArrowDown', 'Home', 'End', 'PageUp', 'PageDown']));
}

// ---- Charts

/** Reads a chart's points, written by the component as JSON in data-points. */
function pointsOf(plot) {
    try {
        return JSON.parse(plot.getAttribute('data-points') ?? '[]');
    } catch {
        return [];
    }
}

/**
 * Watches the charts' plots page-wide: the pointer, or the arrow keys on a focused plot, point at a part, which
 * show(plot, index) draws (index null for none) and which is said, in the words show returns, into the chart's
 * spoken live region. Escape, and the pointer and the focus leaving, take the pointing away.
 */
function watchPlots(selector, count, at, show, spokenOf) {
    const held = new WeakMap();
    const point = (plot, index, speak) => {
        held.set(plot, index);
        const words = show(plot, index);
        if (speak && words) spokenOf(plot).textContent = words;
    };
    document.addEventListener('pointermove', event => {
        const plot = event.target instanceof Element && event.target.closest(selector);
        if (plot) point(plot, at(plot, event), false);
    });
    document.addEventListener('pointerout', event => {
        const plot = event.target instanceof Element && event.target.closest(selector);
        if (plot && !plot.contains(event.relatedTarget) && document.activeElement !== plot) point(plot, null, false);
    });
    document.addEventListener('focusout', event => {
        if (event.target instanceof Element && event.target.matches(selector)) point(event.target, null, false);
    });
    document.addEventListener('keydown', event => {
        const plot = event.target;
        if (!(plot instanceof Element) || !plot.matches(selector) || modified(event)) return;
        const last = count(plot) - 1;
        const now = held.get(plot) ?? null;
        const to = {
            ArrowRight: now === null ? 0 : Math.min(now + 1, last),
            ArrowDown: now === null ? 0 : Math.min(now + 1, last),
            ArrowLeft: now === null ? last : Math.max(now - 1, 0),
            ArrowUp: now === null ? last : Math.max(now - 1, 0),
            Home: 0,
            End: last,
            Escape: null,
        }[event.key];
        if (to === undefined || last < 0) return;
        event.preventDefault();
        point(plot, to, true);
    });
}

/**
 * BarChart: the period under the pointer, or stepped to with the arrow keys, gets the band, and the tip beside it
 * its name, each series' figure and the in-progress note, read from data-points ([centre %, width %, period,
 * [figures], in progress]); the same is said into the chart's live region.
 */
export function watchBarCharts() {
    once('bar-charts', () => watchPlots('.bar-chart__plot[data-points]',
        plot => pointsOf(plot).length,
        (plot, event) => {
            const room = plot.getBoundingClientRect();
            const across = getComputedStyle(plot).direction === 'rtl' ? room.right - event.clientX : event.clientX - room.left;
            const x = across / room.width * 100;
            const index = pointsOf(plot).findIndex(([centre, width]) => Math.abs(x - centre) <= width / 2);
            return index < 0 ? null : index;
        },
        (plot, index) => {
            const band = plot.querySelector('.bar-chart__band');
            const tip = plot.parentElement.querySelector('.bar-chart__tip');
            const point = index === null ? null : pointsOf(plot)[index];
            band.hidden = tip.hidden = !point;
            if (!point) return null;
            const [centre, width, period, figures, inProgress] = point;
            Object.assign(band.style, { insetInlineStart: (centre - width / 2) + '%', inlineSize: width + '%' });
            tip.style.insetInlineStart = centre + '%';
            tip.querySelector('.bar-chart__tip-period').textContent = period;
            const unit = tip.querySelector('.bar-chart__tip-unit')?.textContent ?? '';
            const said = [...tip.querySelectorAll('.bar-chart__tip-value')].map((value, each) => {
                value.querySelector('dd').textContent = figures[each] ?? '';
                return `${value.querySelector('dt').textContent.trim()} ${figures[each] ?? ''} ${unit}`.trim();
            });
            const progress = tip.querySelector('.bar-chart__tip-progress');
            progress.hidden = !inProgress;
            return [`${period}: ${said.join(', ')}`, inProgress ? progress.textContent : null].filter(Boolean).join('. ');
        },
        plot => plot.closest('figure').querySelector('.bar-chart__spoken')));
}

/**
 * DonutChart: the part under the pointer (in the ring, by its sweep in data-points: [start, end, name, figure,
 * share] in turns from twelve o'clock), or under it in the table, or stepped to with the arrow keys, is marked
 * on its slice and its row with --pointed, and written into the pointed centre in place of the total; the same
 * is said into the chart's live region.
 */
export function watchDonutCharts() {
    once('donut-charts', () => {
        const drawn = plot => pointsOf(plot).map((point, index) => point[0] === null ? -1 : index).filter(index => index >= 0);
        const show = (plot, step) => {
            const root = plot.closest('.donut-chart__body').parentElement;
            const index = step === null ? null : drawn(plot)[step] ?? null;
            root.querySelectorAll('[data-part]').forEach(part => part.classList.toggle(
                part.matches('path') ? 'donut-chart__slice--pointed' : 'donut-chart__part--pointed',
                part.getAttribute('data-part') === String(index)));
            const [total, pointed] = plot.querySelectorAll('.donut-chart__centre');
            total.hidden = index !== null;
            pointed.hidden = index === null;
            if (index === null) return null;
            const [, , name, figure, share] = pointsOf(plot)[index];
            pointed.querySelector('.donut-chart__centre-label').textContent = name;
            pointed.querySelector('.donut-chart__centre-figure').textContent = figure;
            pointed.querySelector('.donut-chart__centre-note').textContent = share;
            return `${name}: ${figure}, ${share}`;
        };
        const at = (plot, event) => {
            // The ring is drawn in a 100 by 100 box, centred in the svg at its smaller side.
            const ring = plot.querySelector('svg').getBoundingClientRect();
            const scale = Math.min(ring.width, ring.height) / 100;
            const x = (event.clientX - ring.left - ring.width / 2) / scale;
            const y = (event.clientY - ring.top - ring.height / 2) / scale;
            const reach = Math.hypot(x, y);
            if (reach < 22 || reach > 40) return null;
            const turn = (Math.atan2(x, -y) / (2 * Math.PI) + 1) % 1;
            const points = pointsOf(plot);
            const step = drawn(plot).findIndex(index => turn >= points[index][0] && turn < points[index][1]);
            return step < 0 ? null : step;
        };
        watchPlots('.donut-chart__plot[data-points]', plot => drawn(plot).length, at, show,
            plot => plot.closest('.donut-chart__body').parentElement.querySelector('.donut-chart__spoken'));
        document.addEventListener('pointerover', event => {
            const row = event.target instanceof Element && event.target.closest('.donut-chart__table tr[data-part]');
            const plot = row && row.closest('.donut-chart__table').parentElement.querySelector('.donut-chart__plot[data-points]');
            if (plot) show(plot, drawn(plot).indexOf(Number(row.getAttribute('data-part'))));
        });
        document.addEventListener('pointerout', event => {
            const table = event.target instanceof Element && event.target.closest('.donut-chart__table');
            const plot = table && table.parentElement.querySelector('.donut-chart__plot[data-points]');
            if (plot && !table.contains(event.relatedTarget)) show(plot, null);
        });
    });
}

// ---- The live log

const newestFirst = 'misadex.live-log.newest-first';

/** LiveLog: whether the reader last chose to list the newest entries first, or null where nothing was chosen. */
export function liveLogNewestFirstRemembered() {
    try {
        const remembered = localStorage.getItem(newestFirst);
        return remembered === null ? null : remembered === 'true';
    } catch {
        return null;
    }
}

/** LiveLog: remembers in the browser whether the newest entries are listed first. */
export function rememberLiveLogNewestFirst(first) {
    try {
        localStorage.setItem(newestFirst, String(first));
    } catch {
        // A browser that keeps nothing forgets the choice.
    }
}

/**
 * LiveLog: while the box is following (data-following) it is kept at its end as entries arrive: the top with
 * the newest first (data-newest-first), else the bottom. Scrolling away from the end calls ScrolledAway, and
 * scrolling back to it ReachedEnd.
 */
export function watchLiveLog(box, log) {
    const top = () => box.hasAttribute('data-newest-first');
    const atEnd = () => top() ? box.scrollTop <= 2 : box.scrollHeight - box.clientHeight - box.scrollTop <= 2;
    new MutationObserver(() => {
        if (box.hasAttribute('data-following') && !atEnd()) {
            box.scrollTop = top() ? 0 : box.scrollHeight;
        }
    }).observe(box, { childList: true, subtree: true, attributes: true, attributeFilter: ['data-following', 'data-newest-first'] });
    box.addEventListener('scroll', () => {
        const following = box.hasAttribute('data-following');
        if (following && !atEnd()) log.invokeMethodAsync('ScrolledAway');
        else if (!following && atEnd()) log.invokeMethodAsync('ReachedEnd');
    });
}
